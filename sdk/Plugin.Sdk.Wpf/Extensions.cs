/*
 * Registers a plug-in assembly's routable view models, views and WPF services in Autofac. Once the
 * container is built, it adds a plug-in menu button named after the plug-in, whose handle is
 * disposed with the container. Pressing the button opens the first routable view model in a modal
 * router window on a new STA thread, inside a lifetime scope that also holds the host's view
 * manager.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autofac;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Extensions
{
  public static class ScreenExtensions
  {
    // WPF types are named only where a screen opens: iikoFront has them, a host without WPF never gets there.
    public static ContainerBuilder RegisterScreens(this ContainerBuilder builder, Assembly assembly)
    {
      var types = assembly.CreatableTypes();
      builder.RegisterTypes(types).AssignableTo<IRoutableViewModel>().AsSelf();
      builder.RegisterTypes(types).AsClosedTypesOf(typeof(IViewFor<>));
      builder.Register<IScreen>(_ => new AppRouterScreen()).InstancePerLifetimeScope();
      builder.RegisterType<DialogService>().As<IDialogService>();
      builder.RegisterType<ResourceService>().SingleInstance();
      builder.RegisterBuildCallback(
        scope => scope.Disposer.AddInstanceForDisposal(
          scope.Resolve<IOperationService>().AddButtonToPluginsMenu(
            scope.Resolve<IGeneralConstantsService>().PluginName,
            OpenFirstScreen)));
      return builder;
    }

    private static void OpenFirstScreen(IViewManager viewManager)
    {
      var thread = new Thread(() => ShowFirstScreen(viewManager));
      // WPF requires an STA thread for windows; the new thread also lets the menu callback return
      // while the dialog stays open.
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
    }

    private static void ShowFirstScreen(IViewManager viewManager)
    {
      using (var scope = PluginContext.Container.BeginLifetimeScope(b => b.RegisterInstance(viewManager)))
      {
        var screen = (AppRouterScreen) scope.Resolve<IScreen>();
        // Takes the first registration whose implementation is a routable view model, so the order
        // in which types were registered decides the first screen.
        var firstScreen = PluginContext.Container.ComponentRegistry.Registrations
          .Select(registration => registration.Activator.LimitType)
          .First(type => typeof(IRoutableViewModel).IsAssignableFrom(type));
        // Each window has a thread of its own: its dispatcher is the main thread's scheduler while it is open.
        RxApp.MainThreadScheduler = new System.Reactive.Concurrency.DispatcherScheduler(screen.View.Dispatcher);
        screen.Router.Navigate.Execute((IRoutableViewModel) scope.Resolve(firstScreen)).Subscribe();
        screen.View.ShowDialog();
      }
    }
  }
}
