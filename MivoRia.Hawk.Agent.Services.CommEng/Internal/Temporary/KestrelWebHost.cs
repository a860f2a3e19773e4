/*
 * Builds and runs a Kestrel web host on a thread-pool thread, with SimpleHttpsForwarder as the
 * startup and the forwarder's in-memory configuration layered in. Listeners, timeouts and the
 * server certificate come from KestrelWebHostPolicy. The constructor only stores its dependencies,
 * and all host setup happens when EntryPoint runs. The task returned by StartAsync completes only
 * when Run returns, which includes the case where the injected cancellation token fires.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Reflection;

using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using MivoRia.Hawk.Agent.Services.MicroserviceProcess;
using MivoRia.Hawk.Agent.Foundation.Platform;


namespace MivoRia.Hawk.Agent.Services.CommEng.Internal.Temporary
{
  // Front-end for .NET Core's Kestrel HTTP/HTTPS web server
  class KestrelWebHost : IServiceWebHost
  {
    private ICancellationToken _CancellationToken { get; set; }
    private IConfigurationRoot _Configuration { get; set; }
    private IPlatform _Platform { get; set; }
    private IKestrelWebHostPolicy _Policy { get; set; }

    public async Task StartAsync()
    {
      // Task.Run moves the blocking Run call off the caller's thread, and the returned task still
      // waits for it to finish.
      await Task.Run(EntryPoint);
    }

    public KestrelWebHost(ICancellationToken cancellationToken, IPlatform platform, IKestrelWebHostPolicy policy, IHttpsForwarderPolicy httpsForwarderPolicy)
    {
      _CancellationToken = cancellationToken;
      _Platform = platform;
      _Policy = policy;
      // The cast requires the registered IHttpsForwarderPolicy to also implement
      // IMemoryConfigurationProvider, as HttpsForwarderPolicy does; any other implementation
      // throws InvalidCastException here.
      _Configuration = ((IMemoryConfigurationProvider)httpsForwarderPolicy).ConfigurationRoot;
    }

    private IWebHost BuildWebHost(string[] args)
    {
      // NOTE - this is instantiated during EntryPoint() below

      return (WebHost.CreateDefaultBuilder(args).
              UseConfiguration(_Configuration).
              UseStartup<SimpleHttpsForwarder>().
              ConfigureServices(services => 
                {
                  // Binds the "HttpsForwarder" section, whose keys were rewritten to ":" form,
                  // onto HttpsForwarderPolicy options so that options consumers see the policy
                  // values.
                  services.Configure<HttpsForwarderPolicy>(_Configuration.GetSection("HttpsForwarder"));
                }
              ).
              UseKestrel(options => 
                {
                  // A zero or negative minute count leaves Kestrel's own limit in place; the
                  // policy default is 5 minutes.
                  if (_Policy.KeepAliveTimeoutMin > 0)
                  {
                    options.Limits.KeepAliveTimeout = TimeSpan.FromMinutes(_Policy.KeepAliveTimeoutMin);
                  }

                  if (_Policy.RequestHeadersTimeoutMin > 0)
                  {
                    options.Limits.RequestHeadersTimeout = TimeSpan.FromMinutes(_Policy.RequestHeadersTimeoutMin);
                  }

                  // Plain HTTP is opt-in: the policy port defaults to 0, so no HTTP listener is
                  // added unless a setting provides one.
                  if (_Policy.HttpListenPort > 0)
                  {
                    options.Listen(IPAddress.Any, _Policy.HttpListenPort);
                  }

                  if (_Policy.HttpsListenPort > 0)
                  {
                    options.Listen(IPAddress.Any, _Policy.HttpsListenPort, listenOptions =>
                    {
                      var filename = (_Platform.OperatingSystem.TypeId == PlatformType.Windows) ? _Policy.ServerPfxCertificateFilenameWindows : _Policy.ServerPfxCertificateFilenamePosix;

                      // A bare name such as "servercert.pfx" has an empty directory part, so it is
                      // resolved beside the entry assembly rather than against the current
                      // directory.
                      if (string.IsNullOrEmpty(Path.GetDirectoryName(filename)))
                      {
                        var appDir = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                        filename = Path.Combine(appDir, filename);
                      }

                      Console.WriteLine(string.Format("INFO: Current directory is {0}", System.IO.Directory.GetCurrentDirectory()));
                      Console.WriteLine(string.Format("INFO: Using certificate {0}", filename));

                      listenOptions.UseHttps(filename, _Policy.ServerPfxCertificatePassword);
                    }
                    );
                  }
                }
              ).
             Build()
            );
    }

    private void EntryPoint()
    {
      // Handle case of application running from .dll (skip first arg)
      var args = Environment.GetCommandLineArgs();
      // Drops the first element, which is the program path, and passes the remaining arguments to
      // the default builder.
      var hostArgs = args.TakeLast(args.Length - 1).ToArray();

      var webHost = BuildWebHost(hostArgs);

      // A stop or reset cancels the token, which stops the host as Ctrl+C does.
      using (_CancellationToken.Token.Register(() => webHost.Services.GetRequiredService<IHostApplicationLifetime>().StopApplication()))
      {
        // Run blocks until shutdown; the registration is disposed afterwards, so a later cancel no
        // longer calls into the stopped host.
        webHost.Run();
      }
    }
  }
}
