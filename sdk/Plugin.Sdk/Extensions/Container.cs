/*
 * Start-up steps chained on a built container: hand it to a setter, let Splat's Locator resolve
 * each service type from Autofac, eagerly create [Precreation] types, then call the plug-in's Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Splat;

namespace Plugin.Sdk.Extensions.Container
{
  public static class ContainerExtensions
  {
    public static IContainer SetContainerToLocator(this IContainer container, Action<IContainer> set)
    {
      set(container);
      return container;
    }

    public static IContainer SetReactiveLifetimeScope(this IContainer container)
    {
      foreach (var type in ServiceTypes(container))
        Locator.CurrentMutable.Register(() => container.Resolve(type), type);
      return container;
    }

    public static IContainer CreateAllWithPrecreationAttribute(this IContainer container)
    {
      // The attribute is read from the service type, so a marked class registered only under its
      // interfaces is not created here.
      foreach (var type in ServiceTypes(container).Where(type => type.GetCustomAttribute<PrecreationAttribute>() != null))
        container.Resolve(type);
      return container;
    }

    public static IContainer RunPlugin(this IContainer container, IFrontPlugin plugin, CompositeDisposable subscription)
    {
      plugin.Run(container, subscription);
      return container;
    }

    private static IEnumerable<Type> ServiceTypes(IContainer container) =>
      container.ComponentRegistry.Registrations
        .SelectMany(registration => registration.Services)
        .OfType<IServiceWithType>()
        .Select(service => service.ServiceType)
        .Distinct();
  }
}
