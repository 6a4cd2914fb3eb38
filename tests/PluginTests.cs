/*
 * Exercises the plug-in through its Autofac container and services. Platform listeners are started
 * on loopback addresses and answer GET /api/info, and the tests check detection, the detection
 * worker, reserve caching and the configurator view model. Several tests read or write the same
 * IssueAreaConfig.json in the plug-in's assembly folder, so the assembly attribute turns off
 * parallel runs. Disposing a listener returned by Platform.Program.Start takes that platform off
 * the network partway through a test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Disposables;
using System.Windows.Input;
using Autofac;
using LazyCache;
using Newtonsoft.Json;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Services;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Workers;
using Plugin.Client.IssueArea.Models;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
  public class PluginTests
  {
    private static readonly string ConfigPath = Path.Combine(new GeneralConstantsService().ConfigFolder, "IssueAreaConfig.json");

    [Fact]
    public void EntryPointStartsWorkersAddsMenuButtonAndStops()
    {
      var output = new StringWriter();
      var console = Console.Out;
      // Captures console output so the worker start lines and the final "Plugin stopped." line can
      // be checked after disposal; the finally block restores the console even if the inner
      // assertion throws.
      Console.SetOut(output);
      try
      {
        // Leaving this using disposes EntryPoint, which must remove the button again, as the last
        // assertion checks.
        using (new EntryPoint())
          Assert.Equal(new[] { "Зона выдачи" }, PluginContext.Operations.Buttons.Select(button => button.Caption));
      }
      finally
      {
        Console.SetOut(console);
      }

      Assert.Contains("Worker RefreshPlatformsWorker started, every 00:00:02", output.ToString());
      Assert.Contains("Worker PlatformDetectionWorker started, every 00:01:00", output.ToString());
      Assert.DoesNotContain("ERROR", output.ToString());
      // EndsWith requires "Plugin stopped." to be the last thing written, so nothing may log after
      // it.
      Assert.EndsWith("Plugin stopped." + Environment.NewLine, output.ToString());
      Assert.Empty(PluginContext.Operations.Buttons);
    }

    [Fact]
    public void DetectionFindsExactlyThePlatformsOnTheLan()
    {
      // Only .2 and .3 listen, so any other address in the result fails; sorting removes any
      // dependence on scan order.
      using (var container = BuildContainer())
      using (Platform.Program.Start("127.0.0.2"))
      using (Platform.Program.Start("127.0.0.3"))
        Assert.Equal(
          new[] { "127.0.0.2", "127.0.0.3" },
          container.Resolve<IDetectionService>().GetPlatformIPList().Select(ip => ip.ToString()).OrderBy(ip => ip));
    }

    [Fact]
    public void DetectionWorkerKeepsFoundPlatformsInAutoIpsWhileEnabled()
    {
      using (var container = BuildContainer())
      using (Platform.Program.Start("127.0.0.2"))
      {
        var configuration = container.Resolve<BaseConfigurationService<IssueAreaConfig>>();
        var worker = container.Resolve<PlatformDetectionWorker>();
        configuration.Save(new IssueAreaConfig { AutoIps = { "127.0.0.9" } });
        var saved = File.ReadAllText(ConfigPath);

        worker.Elapsed();
        Assert.Equal(saved, File.ReadAllText(ConfigPath));
        Assert.Equal(new[] { "127.0.0.9" }, configuration.Get().AutoIps);

        // The flag is set on the object returned by Get without saving, so the worker sees it only
        // if Get returns that same instance.
        configuration.Get().AutoIpsEnabled = true;
        using (Platform.Program.Start("127.0.0.3"))
        {
          worker.Elapsed();
          Assert.Equal(new[] { "127.0.0.2", "127.0.0.3" }, SavedConfig().AutoIps);
        }

        worker.Elapsed();
        Assert.Equal(new[] { "127.0.0.2" }, SavedConfig().AutoIps);
      }
    }

    [Fact]
    public void RefreshKeepsTheConnectedPlatformsThatAnswerAndClearDropsThem()
    {
      using (var container = BuildContainer())
      using (Platform.Program.Start("127.0.0.2"))
      {
        var configuration = container.Resolve<BaseConfigurationService<IssueAreaConfig>>();
        var reserves = container.Resolve<IReserveManagementService>();
        var cache = container.Resolve<IAppCache>();
        Func<IEnumerable<string>> cached = () =>
          cache.Get<Dictionary<string, PlatformInfo>>(ReserveManagementService.PlatformsCacheKey)?.Keys.OrderBy(ip => ip);
        // Trace: with automatic search off, only the manual .2 and .4 are asked; .4 has no
        // listener, returns null and is skipped, leaving just .2.
        configuration.Save(new IssueAreaConfig { ManualIps = { "127.0.0.2", "127.0.0.4" }, AutoIps = { "127.0.0.3" } });

        using (Platform.Program.Start("127.0.0.3"))
        {
          reserves.RefreshReserves();
          Assert.Equal(new[] { "127.0.0.2" }, cached());

          configuration.Get().AutoIpsEnabled = true;
          // Now the list is .2, .4, .3 after Distinct; .4 still fails, giving .2 and .3.
          reserves.RefreshReserves();
          Assert.Equal(new[] { "127.0.0.2", "127.0.0.3" }, cached());
        }

        reserves.RefreshReserves();
        Assert.Equal(new[] { "127.0.0.2" }, cached());

        reserves.ClearReserves();
        // ClearReserves removes the whole entry, so the lookup gives null rather than an empty
        // dictionary.
        Assert.Null(cached());
      }
    }

    [Fact]
    public void ConfiguratorLoadsTheConfigAndAddsAndDeletesManualIps()
    {
      File.Delete(ConfigPath);
      // Saves through one configuration service and loads through a second, so the values must
      // reach the view model from what the first one saved.
      new BaseConfigurationService<IssueAreaConfig>(new GeneralConstantsService())
        .Save(new IssueAreaConfig { ManualIps = { "127.0.0.2" }, HallEnabled = true, DeliveryEnabled = true });
      var configuration = new BaseConfigurationService<IssueAreaConfig>(new GeneralConstantsService());
      // Only the configuration service is given; the commands run here must not touch the other,
      // null, dependencies.
      var viewModel = new IssueAreaConfiguratorViewModel(null, configuration, null, null, null, null);

      viewModel.LoadConfigCommand.Execute().Subscribe();
      Assert.True(viewModel.IsHallEnabled && viewModel.IsDeliveryEnabled && !viewModel.IsAutoIpsEnabled);
      Assert.Equal(new[] { "127.0.0.2" }, viewModel.ManualIpCollection);

      viewModel.ManualIp = "127.0.0.5";
      Assert.True(((ICommand) viewModel.AddManualIpCommand).CanExecute(null));
      viewModel.AddManualIpCommand.Execute().Subscribe();
      Assert.Equal(new[] { "127.0.0.2", "127.0.0.5" }, viewModel.ManualIpCollection);
      Assert.Empty(viewModel.ManualIp);

      // The address to remove is passed as the command parameter.
      viewModel.DeleteManualIpCommand.Execute("127.0.0.2").Subscribe();
      Assert.Equal(new[] { "127.0.0.5" }, viewModel.ManualIpCollection);
    }

    [Theory]
    [InlineData("")]
    [InlineData("127.0.1")]
    [InlineData("abc")]
    public void ConfiguratorCantAddAMalformedManualIp(string ip)
    {
      var viewModel = new IssueAreaConfiguratorViewModel(null, null, null, null, null, null) { ManualIp = ip };
      Assert.False(((ICommand) viewModel.AddManualIpCommand).CanExecute(null));
    }

    /// <summary>
    /// Reads the file directly, so the assertion proves the worker saved the change and did not
    /// only alter it in memory.
    /// </summary>
    private static IssueAreaConfig SavedConfig() =>
      JsonConvert.DeserializeObject<IssueAreaConfig>(File.ReadAllText(ConfigPath));

    // As EntryPoint builds it, less the screens; its detection scans the /24 of the host's addresses: stubs/lan's loopback.
    private static IContainer BuildContainer()
    {
      // Stops early unless every host address is loopback, so detection can reach only the test
      // listeners.
      Assert.True(Dns.GetHostAddresses(Dns.GetHostName()).All(IPAddress.IsLoopback), "Run the tests inside stubs/lan");
      // Each container starts without a config file, so addresses saved by an earlier test don't
      // leak in.
      File.Delete(ConfigPath);
      // The plug-in instance only supplies logger tags and plug-in configurations to the builder.
      var plugin = new FrontPlugin();
      return new ContainerBuilder()
        .AddIiko()
        .AddLogger(() => new LoggerConfiguration(), plugin.GetTags)
        .AddAndRegisterWorkers(typeof(EntryPoint).Assembly, new CompositeDisposable())
        .AddPluginConfigurations(plugin)
        .AddGeneralConstantsService<GeneralConstantsService>()
        .RegisterServices(typeof(EntryPoint).Assembly)
        .Build();
    }
  }
}
