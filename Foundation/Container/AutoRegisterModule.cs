using Autofac;

namespace MivoRia.Hawk.Agent.Foundation.Container
{
  /// <summary>
  /// Every concrete subclass found in the program's assemblies is registered in each container that
  /// Container.DoLifetime builds.
  /// </summary>
  public abstract class AutoRegisterModule : Module
  {
  }
}
