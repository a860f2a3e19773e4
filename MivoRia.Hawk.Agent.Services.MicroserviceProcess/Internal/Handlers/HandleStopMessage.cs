/*
 * Handles stop messages by calling DoStop on the single shared controller, which records Stopped
 * and then cancels the run token.
 */
namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess.Internal.Handlers
{
  using Messages.Interfaces;

  internal class HandleStopMessage : HandleSystemMessage, IMessageHandler<IStopMessage>
  {
    public HandleStopMessage(IMicroserviceController controller)
      : base(controller)
    {
    }

    public void Execute(IStopMessage message)
    {
      Controller.DoStop();
    }
  }
}
