// Stand-in for ReactiveUI.Fody.Helpers (not served here): the [Reactive] attribute that the ReactiveUI.Fody stand-in weaves.
using System;

namespace ReactiveUI.Fody.Helpers
{
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class ReactiveAttribute : Attribute
  {
  }
}
