/*
 * Identifies a message and the microservice addresses it comes from and goes to.
 */
namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess.Messages.Interfaces
{
  public interface IMessage
  {
    MessageId Id { get; }
    MicroserviceAddress Source { get; }
    MicroserviceAddress Destination { get; }
  }
}
