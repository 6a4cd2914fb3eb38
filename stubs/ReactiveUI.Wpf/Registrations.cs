// Stand-in for ReactiveUI.Wpf (not served here): ReactiveUI loads ReactiveUI.Wpf.Registrations by name when it starts.
// It gives views activation on Loaded/Unloaded, change notice of dependency properties for Bind, and the dispatcher
// as the main thread's scheduler outside a unit-test runner. Nothing here names a WPF type until a view asks for it.
using System;
using System.ComponentModel;
using Expression = System.Linq.Expressions.Expression;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using Splat;

namespace ReactiveUI.Wpf
{
  public class Registrations : IWantsToRegisterStuff
  {
    public void Register(Action<Func<object>, Type> registerFunction)
    {
      registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
      registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
      if (!ModeDetector.InUnitTestRunner())
        RxApp.MainThreadScheduler = new WaitForDispatcherScheduler(() => DispatcherScheduler.Current);
    }
  }

  public class ActivationForViewFetcher : IActivationForViewFetcher
  {
    public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

    public IObservable<bool> GetActivationForView(IActivatableView view)
    {
      var element = (FrameworkElement) view;
      return Observable
        .FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Loaded += h, h => element.Loaded -= h)
        .Select(_ => true)
        .Merge(
          Observable
            .FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Unloaded += h, h => element.Unloaded -= h)
            .Select(_ => false))
        .StartWith(element.IsLoaded)
        .DistinctUntilChanged();
    }
  }

  public class DependencyObjectObservableForProperty : ICreatesObservableForProperty
  {
    public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged) =>
      typeof(DependencyObject).IsAssignableFrom(type) && FindProperty(type, propertyName) != null ? 4 : 0;

    public IObservable<IObservedChange<object, object>> GetNotificationForProperty(
      object sender, Expression expression, string propertyName, bool beforeChanged, bool suppressWarnings)
    {
      var descriptor = DependencyPropertyDescriptor.FromProperty(FindProperty(sender.GetType(), propertyName), sender.GetType());
      return Observable.Create<IObservedChange<object, object>>(
        observer =>
        {
          EventHandler handler = (s, e) => observer.OnNext(new ObservedChange<object, object>(sender, expression, null));
          descriptor.AddValueChanged(sender, handler);
          return () => descriptor.RemoveValueChanged(sender, handler);
        });
    }

    private static DependencyProperty FindProperty(Type type, string propertyName) =>
      type.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
        ?.GetValue(null) as DependencyProperty;
  }
}
