/*
 * Merges the Plugin.Sdk.Wpf assembly's Theme.xaml into the given resource dictionary.
 */
using System;
using System.Windows;

namespace Plugin.Sdk.Wpf.Services
{
  public class ResourceService
  {
    public void SetTheme(ResourceDictionary resources)
    {
      resources.MergedDictionaries.Add(
        new ResourceDictionary { Source = new Uri("pack://application:,,,/Plugin.Sdk.Wpf;component/Theme.xaml") });
    }
  }
}
