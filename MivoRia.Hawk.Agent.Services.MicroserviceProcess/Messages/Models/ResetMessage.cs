/*
 * Reset request for a given receiver, with its Id derived from the ResetMessage type.
 */
namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess.Messages.Models
{
  using Interfaces;

  internal class ResetMessage : Message, IResetMessage
  {
    public ResetMessage(MicroserviceAddress receiver)
      : base(typeof(ResetMessage), receiver)
    {
    }
  }
}
