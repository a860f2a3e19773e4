// Stand-in for the hosts that the Communications Engine forwards to (<subdomain>.forwarder.example),
// which cannot be had here. It answers every request with what it got: method, host, path and
// query, headers and body. Reached as a proxy: http_proxy=http://localhost:5090.
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace UpstreamStub
{
  public static class Upstream
  {
    public const string Url = "http://localhost:5090";

    public static void Main(string[] args)
    {
      Create(Url).Run();
    }

    public static WebApplication Create(string url)
    {
      var app = WebApplication.CreateSlimBuilder().Build();

      app.Urls.Add(url);
      app.Run(EchoAsync);

      return (app);
    }

    static async Task EchoAsync(HttpContext context)
    {
      var request = context.Request;
      var text = new StringBuilder();

      text.AppendLine($"{request.Method} {request.Host}{request.Path}{request.QueryString}");

      foreach (var header in request.Headers)
      {
        text.AppendLine($"{header.Key}: {header.Value}");
      }

      text.AppendLine();
      text.Append(await new StreamReader(request.Body).ReadToEndAsync());

      // CPS and CPT come from the request; Upstream-Only is not among the forwarded headers.
      context.Response.Headers["CPS"] = request.Headers["CPM"].FirstOrDefault() ?? "none";
      context.Response.Headers["CPT"] = request.Path.Value;
      context.Response.Headers["Upstream-Only"] = "1";

      await context.Response.WriteAsync(text.ToString());
    }
  }
}
