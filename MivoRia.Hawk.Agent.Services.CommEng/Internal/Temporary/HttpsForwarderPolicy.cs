/*
 * Holds the forwarder's settings, starting from defaults and then overwritten by policy entries
 * whose keys begin with "HttpsForwarder" plus the entry key delimiter. The section name is the
 * class name with "Policy" removed. The same entries are also copied into an in-memory
 * configuration with keys rewritten to ":" form, so the web host can layer them in and bind them
 * as options. PopulateProperties relies on the base constructor having already stored the
 * microservice policy, because it reads the entry key delimiter from it.
 */
using System.Linq;
using System.Collections.Generic;

using Microsoft.Extensions.Configuration;

namespace MivoRia.Hawk.Agent.Services.CommEng.Internal.Temporary
{
  internal class HttpsForwarderPolicy : Policy, IHttpsForwarderPolicy, IMemoryConfigurationProvider
  {
    private static class Default
    {
      public const string ForwardedRequestHeaders = "CPM,CPID";
      public const string ForwardedResponseHeaders = "CPS,CPT";
      public const string Host = "forwarder.example";
      public const string Protocol = "http";
      public const int ReadBufferSize = 65536;
      public const string SubDomainList = "autopubqa,instqa,imgqa,lqa,sqa";
      public const string SubDomainListDelimiter = ",";
    }

    public string ForwardedRequestHeaders { get; set; } = Default.ForwardedRequestHeaders;
    public string ForwardedResponseHeaders { get; set; } = Default.ForwardedResponseHeaders;
    public string Host { get; set; } = Default.Host;
    public string Protocol { get; set; } = Default.Protocol;
    /// <summary>
    /// Set through the shared conversion table, so a non-numeric policy value makes Convert.ToInt32
    /// throw during construction.
    /// </summary>
    public int ReadBufferSize { get; set; } = Default.ReadBufferSize;
    public string SubDomainList { get; set; } = Default.SubDomainList;
    public string SubDomainListDelimiter { get; set; } = Default.SubDomainListDelimiter;

    public IConfigurationRoot ConfigurationRoot { get; private set; }

    /// <summary>
    /// Leaves every property at its default; the web host's options binding creates instances this
    /// way and then applies the configuration section.
    /// </summary>
    public HttpsForwarderPolicy() : base(null)
    {
    }

    public HttpsForwarderPolicy(IMicroservicePolicy microservicePolicy, IPolicyDictionary policyDictionary) : base(microservicePolicy) // Don't change signature!
    {
      var policy = policyDictionary.GetEnumerable();

      PopulateProperties(policy);

      var entryKeyDelimiter = microservicePolicy.EntryKeyDelimiter;
      var sectionPrefix = string.Format("{0}{1}", SectionName, entryKeyDelimiter);

      ConfigurationRoot = ConvertPolicyToConfiguration(entryKeyDelimiter, sectionPrefix, policy);
    }

    private IConfigurationRoot ConvertPolicyToConfiguration(string entryKeyDelimiter, string sectionPrefix, IEnumerable<KeyValuePair<string, string>> policySettings)
    {
      //
      // Select policy section (all entries prefixed with policy name)
      //

      var sectionEntries = (from kvp in policySettings select new
      {
        kvp,
        key = kvp.Key
      }
      ).Where(setting => setting.key.StartsWith(sectionPrefix)).Select
      (setting => new 
        { 
          Key = setting.key.Replace(entryKeyDelimiter, ":"),
          setting.kvp.Value 
        }
      ).ToDictionary(entry_ => entry_.Key, entry_ => entry_.Value);

      var configurationBuilder = new ConfigurationBuilder();

      configurationBuilder.AddInMemoryCollection(sectionEntries);

      return (configurationBuilder.Build());
    }
  }
}
