/*
 * Base class for concrete messages: it rejects a null type or an invalid receiver, derives the Id
 * from the concrete message type, sets the destination and starts the source at Self.
 */
namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess.Messages.Models
{
  using System;
  using Interfaces;

  internal abstract class Message : IMessage
  {
    protected Message(Type messageType, MicroserviceAddress receiver)
    {
      if (messageType == null) throw new ArgumentNullException(nameof(messageType));
      if (receiver == MicroserviceAddress.Invalid) throw new ArgumentException($"Message receiver cannot be an invalid address", nameof(receiver));

      Id = new MessageId(messageType);
      Destination = receiver;
    }

    public MessageId Id { get; private set; }
    /// <summary>
    /// Source can only be set inside this class, and nothing here changes it from Self.
    /// </summary>
    public MicroserviceAddress Source { get; private set; } = MicroserviceAddress.Self;
    public MicroserviceAddress Destination { get; set; }
  }
}
