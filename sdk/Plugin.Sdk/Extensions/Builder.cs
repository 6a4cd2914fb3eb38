/*
 * Autofac registration helpers that a plug-in chains while building its container: host services
 * from PluginContext, a Serilog logger that also feeds the host log, configuration services and
 * assembly scans. Scanned workers, handlers and processors are singletons that add themselves to a
 * caller-owned CompositeDisposable when first created, so disposing it disposes them.
 * CreatableTypes is the scan these share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Awesome.Worker.Base;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using IFrontPlugin = Plugin.Sdk.Interfaces.IFrontPlugin;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.Sdk.Extensions.Builder
{
  public static class ContainerBuilderExtensions
  {
    public static ContainerBuilder AddIiko(this ContainerBuilder builder)
    {
      builder.RegisterInstance(PluginContext.Log);
      builder.RegisterInstance<IOperationService>(PluginContext.Operations);
      return builder;
    }

    public static ContainerBuilder AddLogger(
      this ContainerBuilder builder,
      Func<LoggerConfiguration> factory,
      Func<IComponentContext, Dictionary<string, string>> tags)
    {
      builder
        .Register(context =>
        {
          var configuration = factory().WriteTo.Sink(new PluginContextSink(context.Resolve<ILog>()));
          // Each tag becomes a property on every event; e.g. Terminal=T1 adds a property Terminal
          // with the value T1.
          foreach (var tag in tags(context))
            configuration.Enrich.WithProperty(tag.Key, tag.Value);
          // Also sets Serilog's static Log.Logger, so static logging reaches the same sinks; as a
          // single instance, this runs once, when ILogger is first resolved.
          return Log.Logger = configuration.CreateLogger();
        })
        .As<ILogger>()
        .SingleInstance();
      return builder;
    }

    public static ContainerBuilder AddPluginConfigurations(this ContainerBuilder builder, IFrontPlugin plugin)
    {
      builder.RegisterGeneric(typeof(BaseConfigurationService<>)).SingleInstance();
      // The generic service needs an IGeneralConstantsService registration to build its file path.
      plugin.Configuration(builder);
      return builder;
    }

    public static ContainerBuilder AddGeneralConstantsService<T>(this ContainerBuilder builder)
      where T : IGeneralConstantsService
    {
      builder.RegisterType<T>().As<IGeneralConstantsService>().SingleInstance();
      return builder;
    }

    public static ContainerBuilder AddAndRegisterWorkers(
      this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription) =>
      builder.AddAndRegister<BaseWorker>(assembly, subscription);

    public static ContainerBuilder AddAndRegisterHandlers(
      this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription) =>
      builder.AddAndRegister<IHandler>(assembly, subscription);

    public static ContainerBuilder AddAndRegisterPaymentProcessors(
      this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription) =>
      builder.AddAndRegister<IPaymentProcessor>(assembly, subscription);

    public static ContainerBuilder AddAndRegisterChequeTaskProcessor(
      this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription) =>
      builder.AddAndRegister<IChequeTaskProcessor>(assembly, subscription);

    public static ContainerBuilder RegisterServices(this ContainerBuilder builder, Assembly assembly)
    {
      // Only classes whose name ends in "Service" are taken, each registered under all of its
      // interfaces as a singleton; a matching class with no interface gets no service to be
      // resolved by.
      builder
        .RegisterTypes(assembly.CreatableTypes())
        .Where(type => type.Name.EndsWith("Service"))
        .AsImplementedInterfaces()
        .SingleInstance();
      return builder;
    }

    // The assembly's classes that can be created: under a host without WPF its WPF types can't load and are left out.
    public static Type[] CreatableTypes(this Assembly assembly)
    {
      Type[] types;
      try
      {
        types = assembly.GetTypes();
      }
      catch (ReflectionTypeLoadException ex)
      {
        types = ex.Types;
      }
      // Types that failed to load appear as nulls in ReflectionTypeLoadException.Types and are
      // dropped here.
      return types.Where(type => type != null && type.IsClass && !type.IsAbstract).ToArray();
    }

    private static ContainerBuilder AddAndRegister<T>(
      this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
      where T : IDisposable
    {
      builder
        .RegisterTypes(assembly.CreatableTypes())
        .AssignableTo<T>()
        .AsSelf()
        .SingleInstance()
        .OnActivated(args => subscription.Add((IDisposable) args.Instance));
      return builder;
    }

    private sealed class PluginContextSink : ILogEventSink
    {
      private readonly ILog _log;

      public PluginContextSink(ILog log)
      {
        _log = log;
      }

      public void Emit(LogEvent logEvent)
      {
        var message = logEvent.RenderMessage();
        // Fatal and Error go to the host's Error with the exception, Warning goes to Warn, and
        // Verbose, Debug and Information go to Info.
        if (logEvent.Level >= LogEventLevel.Error)
          _log.Error(message, logEvent.Exception);
        else if (logEvent.Level == LogEventLevel.Warning)
          _log.Warn(message);
        else
          _log.Info(message);
      }
    }
  }
}
