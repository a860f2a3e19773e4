using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

using Autofac;
using Autofac.Core;

namespace MivoRia.Hawk.Agent.Foundation.Container
{
  /// <summary>
  /// Bootstrap container: holds the components listed in the microservice configuration file and
  /// builds a new Autofac container for each lifetime.
  /// </summary>
  /// <remarks>
  /// The file is JSON: "components", each with "type" and "services" (objects with an
  /// assembly-qualified "type"), an optional "instanceScope" of "single-instance", and optional
  /// "parameters" (constructor parameter name to a string, or to an object of strings for an
  /// IDictionary&lt;string, string&gt; parameter).
  /// </remarks>
  public class Container
  {
    const string SingleInstanceScope = "single-instance";

    private IReadOnlyList<Action<ContainerBuilder>> _Registrations { get; set; }

    private Container(IReadOnlyList<Action<ContainerBuilder>> registrations)
    {
      _Registrations = registrations;
    }

    public static Container Initialize(string configFilename)
    {
      using var document = JsonDocument.Parse(File.ReadAllText(configFilename));
      var registrations = new List<Action<ContainerBuilder>>();

      foreach (var component in document.RootElement.GetProperty("components").EnumerateArray())
      {
        // Types are loaded here, so their assemblies are among the program's assemblies below.
        var type = Type.GetType(component.GetProperty("type").GetString(), throwOnError: true);
        var services = component.GetProperty("services").EnumerateArray()
                                .Select(service_ => Type.GetType(service_.GetProperty("type").GetString(), throwOnError: true)).ToArray();
        var singleInstance = component.TryGetProperty("instanceScope", out var scope) && scope.GetString() == SingleInstanceScope;
        var parameters = component.TryGetProperty("parameters", out var values) ? values.EnumerateObject().Select(ToParameter).ToArray() : new Parameter[0];

        registrations.Add(builder =>
        {
          var registration = builder.RegisterType(type).As(services).WithParameters(parameters);

          if (singleInstance)
          {
            registration.SingleInstance();
          }
        });
      }

      return (new Container(registrations));
    }

    /// <summary>
    /// Builds a new container, runs the callback with its global scope and disposes the container
    /// when the callback's task ends.
    /// </summary>
    public async Task<TResult> DoLifetime<TResult>(Func<ILifetimeScope, Task<TResult>> callback)
    {
      var builder = new ContainerBuilder();
      var scopeProvider = new ContainerScopeProvider();

      builder.RegisterAssemblyModules<AutoRegisterModule>(ProgramAssemblies());

      foreach (var registration in _Registrations)
      {
        registration(builder);
      }

      builder.RegisterInstance(scopeProvider).As<IContainerScopeProvider>();

      using (var container = builder.Build())
      {
        scopeProvider.GlobalScope = container;

        return (await callback(container));
      }
    }

    private static Parameter ToParameter(JsonProperty parameter)
    {
      object value = (parameter.Value.ValueKind == JsonValueKind.Object)
                      ? parameter.Value.EnumerateObject().ToDictionary(entry_ => entry_.Name, entry_ => entry_.Value.GetString())
                      : parameter.Value.GetString();

      return (new NamedParameter(parameter.Name, value));
    }

    /// <summary>
    /// The loaded assemblies that build on this library, which are the only ones that can hold an
    /// AutoRegisterModule.
    /// </summary>
    private static Assembly[] ProgramAssemblies()
    {
      var foundationName = typeof(AutoRegisterModule).Assembly.GetName().Name;

      return (AppDomain.CurrentDomain.GetAssemblies()
                       .Where(assembly_ => !assembly_.IsDynamic && assembly_.GetReferencedAssemblies().Any(name_ => name_.Name == foundationName))
                       .ToArray());
    }

    private class ContainerScopeProvider : IContainerScopeProvider
    {
      public ILifetimeScope GlobalScope { get; set; }
    }
  }
}
