/*
 * Exposes the token that MicroserviceController cancels on reset or stop.
 */
using System.Threading;

namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess
{
  public interface ICancellationToken
  {
    CancellationToken Token { get; }
  }
}
