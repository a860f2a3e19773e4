using Autofac;

namespace MivoRia.Hawk.Agent.Foundation.Container
{
  /// <summary>
  /// Gives components the global scope of the lifetime they were built in.
  /// </summary>
  public interface IContainerScopeProvider
  {
    ILifetimeScope GlobalScope { get; }
  }
}
