using System;
using System.IO;
using System.Reflection;

using Autofac;

namespace MivoRia.Hawk.Agent.Services.MicroserviceProcess
{
  using Foundation.Container;

  /// <summary>
  /// Entry point that keeps a service alive across resets until it ends in a state other than
  /// Reset.
  /// </summary>
  public static class MicroserviceApp
  {
    public const string DefaultConfigFileExtension = ".config.json";

    #region Public functions

    public static void Run()
    {
      // Initialize the container.
      var                   bootstrapContainer = Container.Initialize(GetEntryAssemblyDefaultConfigFilename());
      MicroserviceState     controlState = MicroserviceState.Stopped;

      do
      {
        // Execute the microservice life cycle within its own global scope.
        // If a reset was requested, loop back and reset the global scope.

        var         result = bootstrapContainer.DoLifetime(async scope_ =>
        {
          var       globalState = MicroserviceState.Stopped;

          // A missing registration is reported and treated as Stopped, ending the loop instead of
          // throwing.
          if (scope_.TryResolve(out IMicroservice microservice))
          {
            globalState = MicroserviceState.Running;

            // Run the service and wait for its completion.
            try
            {
              globalState = await microservice.RunAsync(scope_);
            }
            catch (Exception exp)
            {
              // send exception to Console
              globalState = MicroserviceState.Stopped;
              Console.WriteLine("ERROR: Unhandled exception caught! Terminating microservice." + $"{System.Environment.NewLine}{exp.ToString()}");
            }
          }
          else
          {
            Console.WriteLine($"ERROR: No registered object exists for {nameof(IMicroservice)}. " + "Check your microservice configuration file");
          }
          return (globalState);
        });

        // Run is synchronous, so the caller blocks here until the lifetime's task finishes.
        result.Wait();
        controlState = result.Result;
      }
      while (controlState == MicroserviceState.Reset);
    }

    static string GetEntryAssemblyDefaultConfigFilename()
    {
      // Get entry assembly path
      // Eg. for executable MyExecutable.exe the config file will be MyExecutable.config.json
      string                entryExecutablePath = Assembly.GetEntryAssembly().Location;
      string                entryExecutableDir = Path.GetDirectoryName(entryExecutablePath);
      string                entryExecutableFilenameNoExt = Path.GetFileNameWithoutExtension(entryExecutablePath);
      string                configFilename = $"{entryExecutableFilenameNoExt}{DefaultConfigFileExtension}";

      return (Path.Combine(entryExecutableDir, configFilename));
    }

    #endregion
  }
}
