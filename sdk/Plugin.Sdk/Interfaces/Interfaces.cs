/*
 * Contracts between the SDK and a plug-in: IFrontPlugin supplies log tags, container registrations
 * and start and stop steps, and IGeneralConstantsService gives the plug-in's name and config
 * folder. The empty interfaces and [Precreation] only mark classes for the assembly scans and
 * eager creation.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Autofac;

namespace Plugin.Sdk.Interfaces
{
  public interface IFrontPlugin
  {
    Dictionary<string, string> GetTags(IComponentContext context);
    void Configuration(ContainerBuilder builder);
    void Run(IContainer container, CompositeDisposable subscription);
    void Stop(IContainer container);
  }

  public interface IGeneralConstantsService
  {
    string PluginName { get; }
    string ConfigFolder { get; }
  }

  public interface IHandler : IDisposable
  {
  }

  public interface IPaymentProcessor : IDisposable
  {
  }

  public interface IChequeTaskProcessor : IDisposable
  {
  }
}

namespace Plugin.Sdk.Attributes
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class PrecreationAttribute : Attribute
  {
  }
}
