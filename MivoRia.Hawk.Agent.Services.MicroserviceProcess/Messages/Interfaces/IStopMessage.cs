/*
 * Marks a message that ends the run as Stopped.
 */
namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess.Messages.Interfaces
{
  public interface IStopMessage : IMessage
  {
  }
}
