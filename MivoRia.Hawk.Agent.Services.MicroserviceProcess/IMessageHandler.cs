/*
 * Handles messages of type T; the dispatcher resolves a handler by the message's interface type.
 */
using MivoRia.Hawk.Agent.Services.MicroserviceProcess.Messages.Interfaces;

namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess
{
  public interface IMessageHandler<TMessage> where TMessage : IMessage
  {
    void Execute(TMessage message);
  }
}
