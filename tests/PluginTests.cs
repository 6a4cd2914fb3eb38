using System;
using System.IO;
using System.Linq;
using Resto.Front.Api;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
  public class PluginTests
  {
    [Fact]
    public void EntryPointStartsWorkersAddsMenuButtonAndStops()
    {
      var output = new StringWriter();
      var console = Console.Out;
      Console.SetOut(output);
      try
      {
        using (new EntryPoint())
          Assert.Equal(new[] { "Зона выдачи" }, PluginContext.Operations.Buttons.Select(button => button.Caption));
      }
      finally
      {
        Console.SetOut(console);
      }

      Assert.Contains("Worker RefreshPlatformsWorker started, every 00:00:02", output.ToString());
      Assert.Contains("started, every 00:01:00", output.ToString());
      Assert.DoesNotContain("ERROR", output.ToString());
      Assert.EndsWith("Plugin stopped." + Environment.NewLine, output.ToString());
      Assert.Empty(PluginContext.Operations.Buttons);
    }
  }
}
