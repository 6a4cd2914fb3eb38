// Stand-in for iikoFront: loads the plug-in dll, creates its Resto.Front.Api.IFrontPlugin type as iikoFront does,
// prints the plug-in menu buttons, waits the seconds given (10 by default) and disposes the plug-in.
// Usage: FrontHost.exe PLUGIN.dll [SECONDS]
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Resto.Front.Api;

namespace FrontHost
{
  public static class Program
  {
    public static void Main(string[] args)
    {
      Type[] types;
      try
      {
        types = Assembly.LoadFrom(args[0]).GetTypes();
      }
      catch (ReflectionTypeLoadException ex)
      {
        types = ex.Types;
      }
      var pluginType = types.First(type => type != null && typeof(IFrontPlugin).IsAssignableFrom(type));
      var plugin = (IDisposable) Activator.CreateInstance(pluginType);
      PrintMenu();
      Thread.Sleep(TimeSpan.FromSeconds(args.Length > 1 ? int.Parse(args[1]) : 10));
      plugin.Dispose();
      PrintMenu();
    }

    private static void PrintMenu()
    {
      lock (PluginContext.Operations.Buttons)
        Console.WriteLine(
          $"Plugins menu: {PluginContext.Operations.Buttons.Count} button(s) " +
          string.Join(", ", PluginContext.Operations.Buttons.Select(button => $"\"{button.Caption}\"")));
    }
  }
}
