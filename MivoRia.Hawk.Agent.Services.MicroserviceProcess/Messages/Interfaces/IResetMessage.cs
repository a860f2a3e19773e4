namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess.Messages.Interfaces
{
  /// <summary>
  /// Asks the running service to end and be run again with a fresh container.
  /// </summary>
  public interface IResetMessage : IMessage
  {
  }
}
