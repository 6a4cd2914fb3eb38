/*
 * Serves as the front-system plugin entry point. The constructor builds an Autofac container in
 * one chain: the SDK extensions register loggers, workers, handlers, processors, screens and
 * services from this assembly. The container is then published to the locator and the plugin is
 * run, with subscriptions collected in one CompositeDisposable. FrontPlugin supplies the extra
 * registrations and empty run and stop hooks. Dispose stops the plugin, disposes the container,
 * then the subscriptions, and flushes the log.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Autofac;
using LazyCache;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Extensions.Container;
using Plugin.Sdk.Wpf.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Serilog;
using IFrontPlugin = Plugin.Sdk.Interfaces.IFrontPlugin;

#pragma warning disable 649, 169
namespace Plugin
{
  // ReSharper disable once ArrangeTypeModifiers
  [PluginLicenseModuleId(21016318)]
  // ReSharper disable once UnusedType.Global
  public sealed class EntryPoint : Resto.Front.Api.IFrontPlugin, IDisposable
  {
    /// <summary>
    /// Set only if the builder chain in the constructor completes.
    /// </summary>
    private readonly IContainer _container;
    private readonly IFrontPlugin _frontPlugin;
    private readonly System.Reactive.Disposables.CompositeDisposable _subscription;

    // ReSharper disable once MemberCanBePrivate.Global
    // ReSharper disable once UnusedMember.Global
    public EntryPoint()
    {
      try
      {
        var executedAssembly = Assembly.GetExecutingAssembly();
        _subscription = new System.Reactive.Disposables.CompositeDisposable();
        _frontPlugin = new FrontPlugin();
        // Registrations come before Build; the locator, reactive lifetime scope, precreated
        // instances and RunPlugin all need the built container.
        _container = new ContainerBuilder()
          .AddIiko()
          .AddLogger(() => new LoggerConfiguration(), _frontPlugin.GetTags)
          .AddAndRegisterWorkers(executedAssembly, _subscription)
          .AddAndRegisterHandlers(executedAssembly, _subscription)
          .AddPluginConfigurations(_frontPlugin)
          .AddGeneralConstantsService<App.Services.GeneralConstantsService>()
          .AddAndRegisterPaymentProcessors(executedAssembly, _subscription)
          .AddAndRegisterChequeTaskProcessor(executedAssembly, _subscription)
          .RegisterScreens(executedAssembly)
          .RegisterServices(executedAssembly)
          .Build()
          .SetContainerToLocator(Sdk.Wpf.PluginContext.SetContainer)
          .SetReactiveLifetimeScope()
          .CreateAllWithPrecreationAttribute()
          .RunPlugin(_frontPlugin, _subscription);
      }
      catch (Exception ex)
      {
        // Construction errors are logged, not rethrown, so the host still gets an instance,
        // possibly with unset fields.
        PluginContext.Log.Error(ex.Message, ex);
      }
    }

    public void Dispose()
    {
      // Each shutdown step has its own try block, so a failure in one still lets the later steps
      // run; InvalidComObjectException is logged only as a warning.
      try
      {
        _frontPlugin.Stop(_container);
      }
      catch (InvalidComObjectException ex)
      {
        PluginContext.Log.Warn(ex.Message);
      }
      catch (Exception ex)
      {
        PluginContext.Log.Error(ex.Message, ex);
      }

      try
      {
        _container.Dispose();
      }
      catch (InvalidComObjectException ex)
      {
        PluginContext.Log.Warn(ex.Message);
      }
      catch (Exception ex)
      {
        PluginContext.Log.Error(ex.Message, ex);
      }

      try
      {
        _subscription.Dispose();
      }
      catch (InvalidComObjectException ex)
      {
        PluginContext.Log.Warn(ex.Message);
      }
      catch (Exception ex)
      {
        PluginContext.Log.Error(ex.Message, ex);
      }

      // Flushes the static Serilog logger after all components are gone, so messages they wrote
      // while shutting down are kept.
      Log.CloseAndFlush();

      PluginContext.Log.Info("Plugin stopped.");
    }
  }

  // ReSharper disable once ArrangeTypeModifiers
  public class FrontPlugin : IFrontPlugin
  {
    public Dictionary<string, string> GetTags(IComponentContext context)
    {
      // No extra tags are added to the logger that AddLogger builds with this function.
      return new Dictionary<string, string>();
    }

    public void Configuration(ContainerBuilder builder)
    {
      // One shared cache instance for the whole container.
      builder
        .Register(_ => new CachingService())
        .As<IAppCache>()
        .SingleInstance();
      builder
        .RegisterType<Client.IssueArea.Client.PlatformClient>()
        .As<Client.IssueArea.Interfaces.IPlatformClient>();
      // Registered under the type Get returns. With Autofac's default lifetime, Get is called
      // again on every resolve, so each consumer gets the configuration as it stands at that
      // moment.
      builder
        .Register(context => context.Resolve<Plugin.Sdk.Services.BaseConfigurationService<Plugin.App.Models.IssueAreaConfig>>().Get());
    }

    public void Run(IContainer container, System.Reactive.Disposables.CompositeDisposable subscription)
    {
    }

    public void Stop(IContainer container)
    {
    }
  }
}
