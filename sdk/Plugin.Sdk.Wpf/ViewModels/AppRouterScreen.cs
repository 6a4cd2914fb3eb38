/*
 * Shows ReactiveUI routing in one centred 800×600 window. Whenever the router's current view model
 * changes, the view located for it is given that view model and becomes the window content. The
 * content is set to null when there is no view model or no view is found.
 */
using System;
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.ViewModels
{
  public class AppRouterScreen : ReactiveObject, IScreen
  {
    public AppRouterScreen()
    {
      View = new Window { Width = 800, Height = 600, WindowStartupLocation = WindowStartupLocation.CenterScreen };
      Router.CurrentViewModel.Subscribe(
        viewModel =>
        {
          var view = viewModel == null ? null : ViewLocator.Current.ResolveView(viewModel);
          if (view != null)
            view.ViewModel = viewModel;
          View.Content = view;
        });
    }

    public RoutingState Router { get; } = new RoutingState();

    public Window View { get; }
  }
}
