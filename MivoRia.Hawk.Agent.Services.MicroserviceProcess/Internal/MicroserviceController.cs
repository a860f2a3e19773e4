/*
 * Holds the run state and one cancellation source, shared as a single instance; the stop and reset
 * handlers call DoStop or DoReset, which set the state before cancelling, so RunAsync reads that
 * state once its awaited body returns.
 */
using System.Threading;

namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess.Internal
{
  internal interface IMicroserviceController
  {
    void DoReset();
    void DoStop();
  }

  internal class MicroserviceController : IMicroserviceController, ICancellationToken
  {
    public MicroserviceState
                      MicroserviceState { get; set; }

    public CancellationToken
                      Token => CancellationTokenSource.Token;

    public void DoReset()
    {
      MicroserviceState = MicroserviceState.Reset;

      // cancel future work (triggers task completion)
      CancellationTokenSource.Cancel();
    }

    public void DoStop()
    {
      MicroserviceState = MicroserviceState.Stopped;

      // cancel future work (triggers task completion)
      CancellationTokenSource.Cancel();
    }

    /// <summary>
    /// RunAsync disposes this source after the run, and from then on Token and Cancel throw
    /// ObjectDisposedException.
    /// </summary>
    public CancellationTokenSource
                      CancellationTokenSource { get; private set; } = new CancellationTokenSource();
  }
}
