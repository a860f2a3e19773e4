using System;
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Services.MicroserviceProcess.Messages.Interfaces;

namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess.Internal
{
  using Autofac;
  using Foundation.Container;

  /// <summary>
  /// Routes a message to the handler registered for its message interface in the global scope.
  /// </summary>
  internal class MessageFeatureDispatcher : IMessageReceiver
  {
    static readonly Type                      MessageHandlerGenericType = typeof(IMessageHandler<>);

    IReadOnlyDictionary<Type, Type>
                                              _MessageInterfaceTypeTable { get; set; }
    IContainerScopeProvider
                                              _ScopeProvider { get; set; }

    void IMessageReceiver.ReceiveMessage(IMessage message)
    {
      // get the global container scope
      var           scope = _ScopeProvider.GlobalScope;

      // get interface type which corresponds to this message
      var           msgInterfaceType = GetImplementedMessageInterfaceType(message);

      // resolve it, which will resolve the concrete message handler
      if (scope.TryResolve
                    (
                      MessageHandlerGenericType.MakeGenericType(msgInterfaceType),
                      out object handler
                    )
                  )
      {
        // using dynamic defer binding to runtime and use the overloaded Execute implicit in concrete type
        dynamic     dynamicMessage = message;
        // Binding is deferred to runtime so the handler's typed Execute overload is called without
        // knowing T at compile time.
        dynamic     dynamicHandler = handler;
        dynamicHandler.Execute(dynamicMessage);
      }

    }

    Type GetImplementedMessageInterfaceType(IMessage message)
    {
      // Throws KeyNotFoundException when the message's concrete type is absent from the table
      // built at registration.
      return _MessageInterfaceTypeTable[message.GetType()];
    }

    /// <summary>
    /// Both dependencies come from the container; the table is the one built by
    /// MicroserviceAutoModule.
    /// </summary>
    public MessageFeatureDispatcher(IContainerScopeProvider scopeProvider, IReadOnlyDictionary<Type, Type> messageInterfaceTypeTable)
    {
      _ScopeProvider = scopeProvider;
      _MessageInterfaceTypeTable = messageInterfaceTypeTable;
    }
  }
}
