/*
 * Registers the microservice infrastructure with Autofac: one shared controller, the dispatcher,
 * each message handler found in this assembly and in the entry assembly, and a table that maps
 * concrete message classes to the handled interface. The dispatcher looks up a message's runtime
 * type in that table to resolve IMessageHandler<interface>. The table is registered once both
 * scans have filled it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Autofac;

namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess
{
  using Foundation.Container;
  using Internal;

  internal class MicroserviceAutoModule : AutoRegisterModule
  {
    protected override void Load(ContainerBuilder builder)
    {
      // use a single instance
      builder.RegisterType<MicroserviceController>().As<IMicroserviceController>().As<ICancellationToken>().AsSelf().SingleInstance();
      // Has no lifetime setting, so each resolution gets a new dispatcher, and every dispatcher
      // reads the same table instance.
      builder.RegisterType<MessageFeatureDispatcher>().As<IMessageReceiver>();

      //
      // Register message processing capabilities for this microservice
      //

      // One table holds the message types of both assemblies
      var                   messageInterfaceTypeTable = new Dictionary<Type, Type>();

      // microservice assembly
      RegisterMessageHandlers(
          builder         : builder,
          assembly        : GetType().Assembly,
          table           : messageInterfaceTypeTable);

      // application assembly
      RegisterMessageHandlers(
          builder         : builder,
          assembly        : Assembly.GetEntryAssembly(),
          table           : messageInterfaceTypeTable);

      builder.RegisterInstance(messageInterfaceTypeTable).As<IReadOnlyDictionary<Type, Type>>();
    }

    /// <summary>
    /// Returns a deferred query over all non-abstract classes, nested and non-public ones included,
    /// so each enumeration calls GetTypes again.
    /// </summary>
    public static IEnumerable<Type> AllConcreteClassTypes(Assembly assembly)
    {
      return (
                  from type in assembly.GetTypes()
                  where       type.IsClass && !type.IsAbstract
                  select      type
              );
    }

    /// <summary>
    /// Handlers are found first because the table keeps only interfaces that some handler in this
    /// same assembly handles.
    /// </summary>
    void RegisterMessageHandlers(ContainerBuilder builder, Assembly assembly, IDictionary<Type, Type> table)
    {
      //
      // Register all implementations of IMessageHandler<>
      //
      var                   candidateClasses = AllConcreteClassTypes(assembly);
      var                   msgHandlerIfaceType = typeof(IMessageHandler<>);
      // Yields one entry per class and handled interface, so a class handling two message
      // interfaces appears twice and is registered twice below; the query is deferred and is
      // re-run by each Any call.
      var                   handlerTypes =
                                (
                                  from type in candidateClasses
                                  let         typeInfo = type.GetTypeInfo()
                                  from ifaceType in typeInfo.ImplementedInterfaces
                                  where       ifaceType.IsGenericType && ifaceType.GetGenericTypeDefinition() == msgHandlerIfaceType
                                  select      new
                                              {
                                                Type              = type,
                                                Iface             = ifaceType,
                                                MsgInterfaceType = ifaceType.GenericTypeArguments[0]
                                              }
                                );

      // Maps each concrete message class to the first handled message interface it implements, so
      // the dispatcher can find the handler from a runtime message type.
      var                   messageInterfaceTypeTable =
                                (
                                  from type in candidateClasses
                                  let         typeInfo = type.GetTypeInfo()
                                  from ifaceType in typeInfo.ImplementedInterfaces
                                  where       handlerTypes.Any(ht_ => ht_.MsgInterfaceType == ifaceType)
                                  select      new
                                              {
                                                // A StopMessage maps to IStopMessage because
                                                // HandleStopMessage handles it, but a message class
                                                // whose handler lives only in the other assembly
                                                // gets no entry from either scan.
                                                MessageType            = type,
                                                InterfaceType          = ifaceType
                                              }
                                )
                                .DistinctBy(te_ => te_.MessageType)
                                .ToDictionary(
                                              te_ => te_.MessageType,
                                              te_ => te_.InterfaceType
                                );

      // Added to the one table that Load registers for the dispatcher.
      foreach (var entry in messageInterfaceTypeTable)
      {
        // Add throws when a key is already present, so Load stops on a message class that both
        // scans reach, as when the entry assembly is this assembly.
        table.Add(entry.Key, entry.Value);
      }

      foreach (var handlerType in handlerTypes)
      {
        builder.RegisterType(handlerType.Type).AsImplementedInterfaces().SingleInstance();
      }
    }
  }
}
