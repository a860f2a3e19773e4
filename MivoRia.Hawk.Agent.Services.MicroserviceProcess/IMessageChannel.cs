/*
 * Pairs a receiver for incoming messages with PostMessage for sending them, as returned by
 * IMessagingProvider.OpenChannel.
 */
using MivoRia.Hawk.Agent.Services.MicroserviceProcess.Messages.Interfaces;

namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess
{
  public interface IMessageChannel
  {
    IMessageReceiver Receiver { get; }
    void PostMessage(IMessage message);
  }
}
