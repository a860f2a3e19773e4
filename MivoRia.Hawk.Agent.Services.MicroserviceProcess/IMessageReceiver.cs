/*
 * Takes incoming messages; MessageFeatureDispatcher implements it by resolving and calling the
 * matching handler.
 */
using MivoRia.Hawk.Agent.Services.MicroserviceProcess.Messages.Interfaces;

namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess
{
  public interface IMessageReceiver
  {
    void ReceiveMessage(IMessage message);
  }
}
