/*
 * Stop request for a given receiver, with its Id derived from the StopMessage type.
 */
namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess.Messages.Models
{
  using Interfaces;

  internal class StopMessage : Message, IStopMessage
  {
    public StopMessage(MicroserviceAddress receiver)
      : base(typeof(StopMessage), receiver)
    {
    }
  }
}
