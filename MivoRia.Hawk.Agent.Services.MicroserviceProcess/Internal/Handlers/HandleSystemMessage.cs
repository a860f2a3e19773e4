/*
 * Base class for the stop and reset handlers that holds the controller they act on, injected when
 * Autofac builds the handler.
 */
namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess.Internal.Handlers
{
  internal abstract class HandleSystemMessage
  {
    protected IMicroserviceController
                      Controller { get; private set; }

    protected HandleSystemMessage(IMicroserviceController controller)
    {
      Controller = controller;
    }
  }
}
