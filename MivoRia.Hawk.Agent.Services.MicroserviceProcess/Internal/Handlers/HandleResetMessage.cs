/*
 * Handles reset messages by calling DoReset on the single shared controller, which records Reset
 * and then cancels the run token.
 */
namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess.Internal.Handlers
{
  using Messages.Interfaces;

  internal class HandleResetMessage : HandleSystemMessage, IMessageHandler<IResetMessage>
  {
    public HandleResetMessage(IMicroserviceController controller)
      : base(controller)
    {
    }

    public void Execute(IResetMessage message)
    {
      Controller.DoReset();
    }
  }
}
