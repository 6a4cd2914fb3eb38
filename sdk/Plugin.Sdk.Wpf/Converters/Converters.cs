/*
 * ReactiveUI binding converters from bool to Visibility, and a BindTo overload that uses such a
 * converter as the view-model-to-view override. Each subclass fixes the two Visibility values. The
 * base claims bool-to-Visibility pairs with affinity 100 and every other pair with 0.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Converters
{
  public abstract class BoolToVisibilityConverter : IBindingTypeConverter
  {
    private readonly Visibility _whenTrue;
    private readonly Visibility _whenFalse;

    protected BoolToVisibilityConverter(Visibility whenTrue, Visibility whenFalse)
    {
      _whenTrue = whenTrue;
      _whenFalse = whenFalse;
    }

    public int GetAffinityForObjects(Type fromType, Type toType) =>
      fromType == typeof(bool) && toType == typeof(Visibility) ? 100 : 0;

    public bool TryConvert(object from, Type toType, object conversionHint, out object result)
    {
      // Anything but a boxed true, including null or a non-bool, maps to the false value, and
      // conversion always succeeds; e.g. TrueToHiddenConverter turns null into Visible.
      result = from is true ? _whenTrue : _whenFalse;
      return true;
    }
  }

  public class TrueToVisibleConverter : BoolToVisibilityConverter
  {
    public TrueToVisibleConverter() : base(Visibility.Visible, Visibility.Collapsed)
    {
    }
  }

  public class TrueToHiddenConverter : BoolToVisibilityConverter
  {
    public TrueToHiddenConverter() : base(Visibility.Hidden, Visibility.Visible)
    {
    }
  }

  public static class BindingExtensions
  {
    public static IDisposable BindTo<TValue, TTarget, TTValue>(
      this IObservable<TValue> source,
      TTarget target,
      Expression<Func<TTarget, TTValue>> property,
      IBindingTypeConverter converter)
      where TTarget : class =>
      source.BindTo(target, property, vmToViewConverterOverride: converter);
  }
}
