/*
 * Shows a modal notification window built in code: a bold title, the message and one default
 * button that closes it. The call blocks until the window closes, since ShowDialog returns only
 * then; because the button is IsDefault, Enter also closes it.
 */
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Interfaces;

namespace Plugin.Sdk.Wpf.Services
{
  public class DialogService : IDialogService
  {
    public void ShowNotification(string title, string message, string buttonCaption)
    {
      var button = new Button { Content = buttonCaption, IsDefault = true, Margin = new Thickness(0, 16, 0, 0) };
      var window = new Window
      {
        Title = title,
        SizeToContent = SizeToContent.WidthAndHeight,
        WindowStartupLocation = WindowStartupLocation.CenterScreen,
        ResizeMode = ResizeMode.NoResize,
        Content = new StackPanel
        {
          Margin = new Thickness(24),
          Children =
          {
            new TextBlock { Text = title, FontWeight = FontWeights.Bold, FontSize = 20 },
            new TextBlock { Text = message, FontSize = 16 },
            button
          }
        }
      };
      button.Click += (sender, args) => window.Close();
      window.ShowDialog();
    }
  }
}
