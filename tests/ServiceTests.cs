/*
 * Runs the shipped configuration end to end: each test builds a lifetime from one shared
 * Container, starts the registered IMicroservice without awaiting it, waits until the HTTP port
 * answers, acts, then sends a message that ends the run. RunLifetimeAsync returns the state the
 * run ended in, so tests check stop and reset and that a new lifetime serves again.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using Autofac;
using MivoRia.Hawk.Agent.Foundation.Container;
using MivoRia.Hawk.Agent.Services.MicroserviceProcess;
using MivoRia.Hawk.Agent.Services.MicroserviceProcess.Messages.Interfaces;
using MivoRia.Hawk.Agent.Services.MicroserviceProcess.Messages.Models;
using UpstreamStub;
using Xunit;

// The service tests share the shipped ports, and the policy tests set environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MivoRia.Hawk.Agent.Tests
{
  /// <summary>
  /// The shipped configuration file, run as the program runs it: Container.Initialize, DoLifetime
  /// and the registered IMicroservice.
  /// </summary>
  public class ServiceTests
  {
    const string HttpUrl = "http://localhost:5080";
    const string HttpsUrl = "https://localhost:5443";

    /// <summary>
    /// Bypasses any proxy so requests reach the forwarder directly, and accepts whatever
    /// certificate it presents.
    /// </summary>
    static readonly HttpClient Client = new HttpClient(new HttpClientHandler
    {
      UseProxy = false,
      ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
    });

    /// <summary>
    /// Read once; each DoLifetime call still builds its own container from these registrations.
    /// </summary>
    static readonly Container Bootstrap = Container.Initialize(Path.Combine(AppContext.BaseDirectory, "MivoRia.Hawk.Agent.Services.CommEng.config.json"));

    /// <summary>
    /// Runs one lifetime; whileServing gets its global scope once the web host answers.
    /// </summary>
    static Task<MicroserviceState> RunLifetimeAsync(Func<ILifetimeScope, Task> whileServing)
    {
      return Bootstrap.DoLifetime(async scope =>
      {
        var run = scope.Resolve<IMicroservice>().RunAsync(scope);

        // Polls every 100 ms; after 100 failed tries the filter is false and the next failure ends
        // the lifetime, about ten seconds in.
        for (var tries = 0; ; tries++)
        {
          try
          {
            await Client.GetAsync(HttpUrl);
            break;
          }
          catch (HttpRequestException) when (tries < 100)
          {
            await Task.Delay(100);
          }
        }

        await whileServing(scope);

        // A run not ending within 30 seconds throws TimeoutException instead of hanging the test.
        return (await run.WaitAsync(TimeSpan.FromSeconds(30)));
      });
    }

    static Task Send(ILifetimeScope scope, IMessage message)
    {
      scope.Resolve<IMessageReceiver>().ReceiveMessage(message);

      return (Task.CompletedTask);
    }

    static HttpRequestMessage Request(HttpMethod method, string url)
    {
      var request = new HttpRequestMessage(method, url);

      // CPM is a forwarded header and Other is not, as the assertions check.
      request.Headers.Add("CPM", "7");
      request.Headers.Add("Other", "x");

      return (request);
    }

    [Fact]
    public async Task ForwardsRequestsOverHttpAndHttpsToTheSubdomainsHost()
    {
      await using var upstream = Upstream.Create(Upstream.Url);
      await upstream.StartAsync();
      // The forwarder's plain client uses the default proxy, so every forwarded host reaches the
      // stub.
      HttpClient.DefaultProxy = new WebProxy(Upstream.Url, BypassOnLocal: true);

      // Longer than ReadBufferSize, so the answer comes back in several pieces.
      var body = new string('b', 100000);
      HttpResponseMessage get = null, post = null, missing = null;

      await RunLifetimeAsync(async scope =>
      {
        try
        {
          get = await Client.SendAsync(Request(HttpMethod.Get, HttpUrl + "/sqa/api/ping?x=1"));

          var postRequest = Request(HttpMethod.Post, HttpsUrl + "/lqa/api/post");
          postRequest.Content = new StringContent(body);
          post = await Client.SendAsync(postRequest);

          missing = await Client.SendAsync(Request(HttpMethod.Get, HttpUrl + "/nosuch/api"));
        }
        finally
        {
          // In finally so the run ends even when a request fails, instead of waiting for the
          // timeout.
          await Send(scope, new StopMessage(MicroserviceAddress.Self));
        }
      });

      var getText = await get.Content.ReadAsStringAsync();
      Assert.StartsWith("GET sqa.forwarder.example/api/ping?x=1\n", getText);
      Assert.Contains("\nCPM: 7\n", getText);
      Assert.DoesNotContain("Other", getText);
      // The stub copies CPM into CPS and the upstream path into CPT, proving both header
      // directions; unlisted Upstream-Only stays behind.
      Assert.Equal("7", get.Headers.GetValues("CPS").Single());
      Assert.Equal("/api/ping", get.Headers.GetValues("CPT").Single());
      Assert.False(get.Headers.Contains("Upstream-Only"));

      var postText = await post.Content.ReadAsStringAsync();
      Assert.StartsWith("POST lqa.forwarder.example/api/post\n", postText);
      // The body arrives unchanged after the chunked copy over HTTPS.
      Assert.EndsWith("\n\n" + body, postText);
      Assert.Equal("7", post.Headers.GetValues("CPS").Single());

      Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
    }

    [Fact]
    public async Task ResetMessageEndsTheRunAndAFreshLifetimeServesAgain()
    {
      // Reset ends the first run; the second lifetime shows a fresh container serves again.
      Assert.Equal(MicroserviceState.Reset, await RunLifetimeAsync(scope => Send(scope, new ResetMessage(MicroserviceAddress.Self))));

      // RunLifetimeAsync waits until the port answers again.
      Assert.Equal(MicroserviceState.Stopped, await RunLifetimeAsync(scope => Send(scope, new StopMessage(MicroserviceAddress.Self))));
    }

    [Fact]
    public async Task StopMessageEndsTheRunAndThePortNoLongerAnswers()
    {
      var stop = new StopMessage(MicroserviceAddress.Self);

      Assert.Equal(MicroserviceAddress.Self, stop.Destination);
      Assert.Equal(MicroserviceState.Stopped, await RunLifetimeAsync(scope => Send(scope, stop)));

      // Once the run has stopped, nothing answers on the port.
      await Assert.ThrowsAsync<HttpRequestException>(() => Client.GetAsync(HttpUrl));
    }
  }
}
