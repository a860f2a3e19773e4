/*
 * Defines one run of a microservice: RunAsync checks that stop and reset handlers are registered,
 * marks the shared controller Running, awaits the subclass's RunServiceAsync and returns the state
 * the controller ends in. On a normal return the caller sees Stopped or Reset, and MicroserviceApp
 * loops with a fresh scope on Reset. The controller's token is cancelled and disposed on every
 * exit.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Autofac;
using MivoRia.Hawk.Agent.Services.MicroserviceProcess.Messages;
using MivoRia.Hawk.Agent.Services.MicroserviceProcess.Messages.Interfaces;

namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess
{
  using Foundation.Container;
  using Internal;

  public interface IMicroservice
  {
    Task<MicroserviceState> RunAsync(ILifetimeScope globalScope);
  }

  public enum MicroserviceState
  {
    Stopped,
    Running,
    Reset
  }

  public abstract class Microservice : IMicroservice
  {
    protected Microservice()
    {
    }

    async Task<MicroserviceState> IMicroservice.RunAsync
    (
        ILifetimeScope  globalScope
    )
    {
      // Both checks run before the controller is touched, so a missing handler throws while the
      // state is still unchanged.
      if (!globalScope.IsRegistered(typeof(IMessageHandler<>).MakeGenericType(typeof(IStopMessage))))
      {
        throw new InvalidOperationException($"{nameof(IStopMessage)} handler not registered");
      }

      if (!globalScope.IsRegistered(typeof(IMessageHandler<>).MakeGenericType(typeof(IResetMessage))))
      {
        throw new InvalidOperationException($"{nameof(IResetMessage)} handler not registered");
      }

      var                     controller = globalScope.Resolve<MicroserviceController>();

      MicroserviceState       state = MicroserviceState.Stopped;
      var                     tokenSource = controller.CancellationTokenSource;

      try
      {
        controller.MicroserviceState = MicroserviceState.Running;

        try
        {
          if (!tokenSource.IsCancellationRequested)
          {
            await RunServiceAsync(globalScope);
          }

          // Read after the await so that a DoReset or DoStop during the run is seen; for example
          // DoReset yields Reset, while a body that returns on its own leaves Running, which is
          // reported as Stopped.
          state = controller.MicroserviceState;

          if (state == MicroserviceState.Running)
          {
            state = MicroserviceState.Stopped;
          }
        }
        finally
        {
          // Cancel the token if the operation has not already been cancelled
          if (!tokenSource.IsCancellationRequested)
          {
            // Cancels anything still waiting on the token when the body ended without a stop or
            // reset.
            tokenSource.Cancel();
          }
        }
      }
      finally
      {
        // dispose token source
        tokenSource?.Dispose();
        tokenSource = null;
      }

      return state;
    }

    protected abstract Task RunServiceAsync(ILifetimeScope globalScope);
  }
}
