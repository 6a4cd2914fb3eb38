// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only what the plug-in and its SDK call.
// The log prints to the console; the plug-in menu is a list that the stand-in host reads.
using System;
using System.Collections.Generic;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
  public interface IFrontPlugin
  {
  }

  public interface ILog
  {
    void Info(string message);
    void Warn(string message);
    void Error(string message, Exception exception);
  }

  public interface IOperationService
  {
    IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback);
  }

  public static class PluginContext
  {
    public static ILog Log { get; } = new ConsoleLog();
    public static PluginsMenu Operations { get; } = new PluginsMenu();
  }

  public sealed class ConsoleLog : ILog
  {
    public void Info(string message) => Write("INFO", message);
    public void Warn(string message) => Write("WARN", message);
    public void Error(string message, Exception exception) => Write("ERROR", $"{message} {exception}");
    private static void Write(string level, string message) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {message}");
  }

  public sealed class PluginsMenu : IOperationService
  {
    public List<MenuButton> Buttons { get; } = new List<MenuButton>();

    public IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback)
    {
      // The callback is dropped, so this button opens nothing; in iikoFront the callback runs when
      // the button is pressed.
      var button = new MenuButton { Caption = caption, Menu = this };
      lock (Buttons)
        Buttons.Add(button);
      return button;
    }
  }

  public sealed class MenuButton : IDisposable
  {
    public string Caption { get; set; }
    internal PluginsMenu Menu { get; set; }

    public void Dispose()
    {
      lock (Menu.Buttons)
        Menu.Buttons.Remove(this);
    }
  }
}

namespace Resto.Front.Api.Attributes
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class PluginLicenseModuleIdAttribute : Attribute
  {
    public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;
    public int ModuleId { get; }
  }
}

namespace Resto.Front.Api.UI
{
  public interface IViewManager
  {
    string ShowKeyboard(string caption, string initialText);
  }
}
