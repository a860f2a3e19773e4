/*
 * Forwards each request whose first path segment is a subdomain in the policy's list to that
 * subdomain's host, and streams the answer back. Configure reads the policy once and hands it to a
 * single terminal handler, so every request goes through ForwardAsync. The request body is
 * buffered whole; the response body is copied in ReadBufferSize chunks. Only headers named in the
 * policy's comma-separated lists cross, in either direction.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace MivoRia.Hawk.Agent.Services.CommEng.Internal.Temporary
{
  /// <summary>
  /// Web host startup that forwards "/&lt;subdomain&gt;/&lt;path&gt;" to
  /// "&lt;Protocol&gt;://&lt;subdomain&gt;.&lt;Host&gt;/&lt;path&gt;", passing on only the listed headers.
  /// </summary>
  internal class SimpleHttpsForwarder
  {
    // A plain client, so the usual proxy variables apply.
    private HttpClient _Client { get; } = new HttpClient();

    public void ConfigureServices(IServiceCollection services)
    {
    }

    public void Configure(IApplicationBuilder app, IOptions<HttpsForwarderPolicy> options)
    {
      var policy = options.Value;

      app.Run(context => ForwardAsync(context, policy));
    }

    private async Task ForwardAsync(HttpContext context, HttpsForwarderPolicy policy)
    {
      // "/sqa/api/ping" gives "", "sqa" and "api/ping"
      var segments = context.Request.Path.ToUriComponent().Split('/', 3);
      var subDomains = policy.SubDomainList.Split(policy.SubDomainListDelimiter);

      // With no subdomain segment, or one not in the list, the answer is 404 and nothing is sent
      // upstream.
      if (segments.Length < 2 || !subDomains.Contains(segments[1]))
      {
        context.Response.StatusCode = StatusCodes.Status404NotFound;
        return;
      }

      // "/sqa" alone has no third segment, so the upstream path is empty.
      var path = (segments.Length > 2) ? segments[2] : string.Empty;
      // QueryString keeps its leading "?", so "?x=1" is appended as is.
      var uri = string.Format("{0}://{1}.{2}/{3}{4}", policy.Protocol, segments[1], policy.Host, path, context.Request.QueryString);

      using var request = new HttpRequestMessage(new HttpMethod(context.Request.Method), uri);
      using var body = new MemoryStream();

      await context.Request.Body.CopyToAsync(body);

      if (body.Length > 0)
      {
        request.Content = new ByteArrayContent(body.ToArray());
      }

      foreach (var name in HeaderNames(policy.ForwardedRequestHeaders))
      {
        if (context.Request.Headers.TryGetValue(name, out var values))
        {
          request.Headers.TryAddWithoutValidation(name, values.ToArray());
        }
      }

      // ResponseHeadersRead returns once headers arrive, so the body is streamed below rather than
      // buffered.
      using var response = await _Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, context.RequestAborted);

      context.Response.StatusCode = (int)response.StatusCode;

      foreach (var name in HeaderNames(policy.ForwardedResponseHeaders))
      {
        // Headers such as Content-Type belong to the content, so both collections are searched.
        if (response.Headers.TryGetValues(name, out var values) || response.Content.Headers.TryGetValues(name, out values))
        {
          context.Response.Headers[name] = values.ToArray();
        }
      }

      using var content = await response.Content.ReadAsStreamAsync();
      // With a 1024-byte buffer, a 100000-byte answer takes at least 98 reads.
      var buffer = new byte[policy.ReadBufferSize];
      int count;

      while ((count = await content.ReadAsync(buffer, 0, buffer.Length, context.RequestAborted)) > 0)
      {
        await context.Response.Body.WriteAsync(buffer, 0, count, context.RequestAborted);
      }
    }

    private static string[] HeaderNames(string list)
    {
      // " CPM , ,Other" yields CPM and Other.
      return (list.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
    }
  }
}
