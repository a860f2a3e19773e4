/*
 * Starts the service by resolving the web host from the global scope and awaiting its start; with
 * KestrelWebHost, that await lasts until the host stops.
 */
using System.Threading.Tasks;

using Autofac;

using MivoRia.Hawk.Agent.Services.CommEng.Internal.Temporary;

using MivoRia.Hawk.Agent.Services.MicroserviceProcess;

namespace MivoRia.Hawk.Agent.Services.CommEng.Internal
{
  internal class CommunicationsEngineMicroservice : Microservice
  {
    protected override async Task RunServiceAsync(ILifetimeScope globalScope)
    {
      var serviceWebHost = globalScope.Resolve<IServiceWebHost>();

      await serviceWebHost.StartAsync();
    }
  }
}
