/*
 * Checks, with settings built in memory, how MicroservicePolicy filters keys by environment and
 * picks its active environment and key delimiter, and how the Kestrel and forwarder policies
 * parse, decode and reject values. The environment-variable helper and the culture test change
 * shared state and restore it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using MivoRia.Hawk.Agent.Services.CommEng.Internal;
using MivoRia.Hawk.Agent.Services.CommEng.Internal.Temporary;
using Xunit;

namespace MivoRia.Hawk.Agent.Tests
{
  /// <summary>
  /// The rules by which the configuration file's settings reach the policies.
  /// </summary>
  public class PolicyTests
  {
    static MicroservicePolicy Settings(string activeEnvironment, params string[] keysAndValues)
    {
      // Arguments are key, value pairs: ("a","1","b","2") gives {a:1, b:2}; an odd last argument
      // is ignored and a repeated key throws.
      var settings = Enumerable.Range(0, keysAndValues.Length / 2).ToDictionary(i_ => keysAndValues[2 * i_], i_ => keysAndValues[2 * i_ + 1]);

      return (new MicroservicePolicy(activeEnvironment, settings));
    }

    static KestrelWebHostPolicy Kestrel(params string[] keysAndValues)
    {
      // Fixed to PROD, so only global and PROD-prefixed keys reach the policy.
      var policy = Settings("PROD", keysAndValues);

      return (new KestrelWebHostPolicy(policy, policy));
    }

    static void WithEnvironmentVariable(string name, string value, Action action)
    {
      Environment.SetEnvironmentVariable(name, value);

      try
      {
        action();
      }
      finally
      {
        // Setting null removes the variable, even if the action throws.
        Environment.SetEnvironmentVariable(name, null);
      }
    }

    [Fact]
    public void MicroservicePolicyKeepsGlobalAndActiveEnvironmentKeys()
    {
      // The padded, lower-case environment still matches PROD keys; PROD|A.Both beats the global
      // A.Both though listed first, and the QA key is dropped.
      var policy = Settings(" prod ", "PROD|A.Both", "4", "A.Global", "1", "PROD|A.Active", "2", "QA|A.Other", "3", "A.Both", "5");

      Assert.Equal(new Dictionary<string, string> { ["A.Global"] = "1", ["A.Active"] = "2", ["A.Both"] = "4" }, policy.GetEnumerable().ToDictionary(e_ => e_.Key, e_ => e_.Value));
    }

    [Fact]
    public void MicroservicePolicyEnvironmentVariableOverridesTheGivenEnvironment()
    {
      // The variable's "qa" replaces the PROD argument and is upper-cased, so QA keys survive and
      // PROD ones vanish.
      WithEnvironmentVariable("Microservice_ActiveEnvironment", "qa", () =>
      {
        var policy = Settings("PROD", "PROD|A.Active", "2", "QA|A.Other", "3");

        Assert.Equal("QA", policy.ActiveEnvironment);
        Assert.Equal("3", policy["A.Other"]);
        Assert.Null(policy["A.Active"]);
      });
    }

    [Fact]
    public void MicroservicePolicyEntryKeyDelimiterIsUsedByTheOtherPolicies()
    {
      // With "/" as delimiter, the slash-separated key is read as the Kestrel port.
      Assert.Equal(5081, Kestrel("Microservice.EntryKeyDelimiter", "/", "KestrelWebHost/HttpListenPort", "5081").HttpListenPort);
    }

    [Fact]
    public void KestrelWebHostPolicySetsIntegerDoubleAndStringValuesInAnyCulture()
    {
      var culture = CultureInfo.CurrentCulture;
      // de-DE writes 0.5 as "0,5", so passing shows culture-independent parsing.
      CultureInfo.CurrentCulture = new CultureInfo("de-DE");

      try
      {
        var policy = Kestrel("KestrelWebHost.HttpsListenPort", "5443",
                             "KestrelWebHost.KeepAliveTimeoutMin", "0.5",
                             "KestrelWebHost.ServerPfxCertificateFilenamePosix", "other.pfx");

        Assert.Equal(5443, policy.HttpsListenPort);
        Assert.Equal(0.5, policy.KeepAliveTimeoutMin);
        Assert.Equal("other.pfx", policy.ServerPfxCertificateFilenamePosix);
      }
      finally
      {
        CultureInfo.CurrentCulture = culture;
      }
    }

    [Fact]
    public void KestrelWebHostPolicyDecodesThePasswordAndTheEnvironmentVariableOverridesIt()
    {
      // The stored value is encoded and read back decoded; the encoded environment variable
      // replaces it.
      Assert.Equal("secret", Kestrel("KestrelWebHost.ServerPfxCertificatePassword", "dGVyY2Vz").ServerPfxCertificatePassword);

      WithEnvironmentVariable("KestrelWebHost_ServerPfxCertificatePassword", "cmVodG8=", () =>
      {
        Assert.Equal("other", Kestrel("KestrelWebHost.ServerPfxCertificatePassword", "dGVyY2Vz").ServerPfxCertificatePassword);
      });
    }

    [Fact]
    public void KestrelWebHostPolicyRefusesAnEmptyCertificateFilename()
    {
      Assert.Throws<InvalidOperationException>(() => Kestrel("KestrelWebHost.ServerPfxCertificateFilenamePosix", " "));
    }

    [Fact]
    public void HttpsForwarderPolicySectionBecomesTheWebHostConfiguration()
    {
      // The Kestrel key shows other sections stay out of the forwarder's configuration.
      var settings = Settings("PROD", "HttpsForwarder.Host", "example.test", "HttpsForwarder.ReadBufferSize", "1024", "KestrelWebHost.HttpListenPort", "1", "HttpsForwarder.Extra", "x");
      var policy = new HttpsForwarderPolicy(settings, settings);

      // Dotted keys become colon-separated, and an unknown HttpsForwarder key is kept.
      Assert.Equal("example.test", policy.ConfigurationRoot["HttpsForwarder:Host"]);
      Assert.Equal("x", policy.ConfigurationRoot["HttpsForwarder:Extra"]);
      Assert.Null(policy.ConfigurationRoot["KestrelWebHost:HttpListenPort"]);
      Assert.Equal("example.test", policy.Host);
      Assert.Equal(1024, policy.ReadBufferSize);
    }
  }
}
