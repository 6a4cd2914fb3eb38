/*
 * A button captioned "Description: Text" that, when clicked, lets the user edit Text on the host's
 * on-screen keyboard. Both properties share one change callback that rebuilds Content. Text binds
 * two-way by default, so a typed value reaches the bound source without a Mode on the binding.
 */
using System.Windows;
using System.Windows.Controls;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Controls
{
  public class TouchInputWithDescription : Button
  {
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
      nameof(Text),
      typeof(string),
      typeof(TouchInputWithDescription),
      new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ShowCaption));

    public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
      nameof(Description),
      typeof(string),
      typeof(TouchInputWithDescription),
      new PropertyMetadata(string.Empty, ShowCaption));

    public string Text
    {
      get => (string) GetValue(TextProperty);
      set => SetValue(TextProperty, value);
    }

    public string Description
    {
      get => (string) GetValue(DescriptionProperty);
      set => SetValue(DescriptionProperty, value);
    }

    public IViewManager ViewManager { get; set; }

    protected override void OnClick()
    {
      base.OnClick();
      // With no ViewManager set, or a null answer from the keyboard, Text keeps its value.
      var text = ViewManager?.ShowKeyboard(Description, Text);
      if (text != null)
        Text = text;
    }

    private static void ShowCaption(DependencyObject control, DependencyPropertyChangedEventArgs args)
    {
      var input = (TouchInputWithDescription) control;
      input.Content = $"{input.Description}: {input.Text}";
    }
  }
}
