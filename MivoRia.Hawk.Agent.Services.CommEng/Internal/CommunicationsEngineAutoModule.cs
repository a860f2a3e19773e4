/*
 * Registers both web-host policies as single shared instances, and pins HttpsForwarderPolicy to
 * its two-argument constructor so the container fills it from the microservice policy instead of
 * using the parameterless one.
 */
using Autofac;

using MivoRia.Hawk.Agent.Foundation.Container;

using MivoRia.Hawk.Agent.Services.CommEng.Internal.Temporary;

namespace MivoRia.Hawk.Agent.Services.CommEng.Internal
{
  internal class CommunicationsEngineAutoModule : AutoRegisterModule
  {
    protected override void Load(ContainerBuilder builder)
    {
      builder.RegisterType<HttpsForwarderPolicy>().As<IHttpsForwarderPolicy>().UsingConstructor(typeof(IMicroservicePolicy), typeof(IPolicyDictionary)).SingleInstance();
      builder.RegisterType<KestrelWebHostPolicy>().As<IKestrelWebHostPolicy>().SingleInstance();
    }
  }
}
