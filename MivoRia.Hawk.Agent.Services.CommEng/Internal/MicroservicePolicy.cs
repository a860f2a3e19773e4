using System;
using System.Linq;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Services.CommEng.Internal
{
  /// <summary>
  /// Filters raw configuration down to one environment and serves it as a flat key lookup for the
  /// other policies.
  /// </summary>
  internal class MicroservicePolicy : Policy, IMicroservicePolicy, IPolicyDictionary
  {
    private static class Default
    {
      public const string Environment = "PROD";
      public const string EntryKeyDelimiter = ".";
      public const string EnvironmentDelimiter = "|";
    }

    private IReadOnlyDictionary<string, string> _ActivePolicyTable;

    public string this[string key]
    {
      get
      {
        string data;

        // A null key is looked up as an empty string, and a missing key yields null rather than
        // throwing.
        if (_ActivePolicyTable.TryGetValue(key ?? string.Empty, out data) == false)
        {
          return (null);
        }

        return (data);
      }
    }

    public IEnumerable<KeyValuePair<string, string>> GetEnumerable()
    {
      return (_ActivePolicyTable.AsEnumerable());
    }

    public string ActiveEnvironment { get; private set; } = Default.Environment;
    public string EntryKeyDelimiter { get; private set; } = Default.EntryKeyDelimiter;
    public string EnvironmentDelimiter { get; private set; } = Default.EnvironmentDelimiter;

    public MicroservicePolicy(string activeEnvironment, IDictionary<string, string> configurationSettings) : base(null)
    {
      //
      // Select policy settings from active environment and make active policy table
      //

      {
        // Override defaults with specifics from caller

        if (string.IsNullOrWhiteSpace(activeEnvironment) == false)
        {
          // Environment names are trimmed and upper-cased, so prefixes such as "PROD|" are matched
          // in upper case.
          ActiveEnvironment = activeEnvironment.Trim().ToUpperInvariant();
        }

        // The environment variable runs after the caller's value, so it takes precedence over it.
        CheckEnvironmentVariableOverrides();

        Console.WriteLine(string.Format("{0} is {1}", nameof(ActiveEnvironment), ActiveEnvironment));

        // Select all 'global overrides' keys (i.e. those without any environment prefix)
        // and all entries associated with the active environment

        var activeEnvKey = string.Format("{0}{1}", ActiveEnvironment, EnvironmentDelimiter);

        // Keeps keys with no "|" plus keys starting with "<ENV>|", stripping that prefix. For
        // example, "PROD|Kestrel.HttpsListenPort" becomes "Kestrel.HttpsListenPort". If both forms
        // remain after stripping, the active environment's entry, ordered last, wins.
        _ActivePolicyTable = configurationSettings.Select(entry => new
        {
          entry, 
          hasNoEnvironment = ! entry.Key.Contains(EnvironmentDelimiter) 
        }).Select(flagged => new
        {
          flagged,
          hasActiveEnvironment = flagged.entry.Key.StartsWith(activeEnvKey)
        }).Where(candidate => candidate.flagged.hasNoEnvironment || candidate.hasActiveEnvironment).OrderBy(candidate => candidate.hasActiveEnvironment).
        Select
        (candidate => new 
          { 
            Key = candidate.hasActiveEnvironment ? candidate.flagged.entry.Key.Substring(activeEnvKey.Length) : candidate.flagged.entry.Key, 
            Value = candidate.flagged.entry.Value 
          }
        ).GroupBy(entry_ => entry_.Key.Trim(), entry_ => entry_.Value).ToDictionary(group_ => group_.Key, group_ => group_.Last());

        // Microservice member key delimiter can be specified in policy section

        var sectionPrefix = string.Format("{0}{1}", SectionName, Default.EntryKeyDelimiter);
        // Always looked up with the default "." delimiter, because the custom delimiter is not
        // known yet.
        var entryKeyDelimiterName = string.Format("{0}{1}", sectionPrefix, nameof(EntryKeyDelimiter));
        // Reading through the indexer requires that the table is already built above.
        var newEntryKeyDelimiter = this[entryKeyDelimiterName];

        // Without this entry the default "." delimiter is kept.
        if (newEntryKeyDelimiter != null)
        {
          EntryKeyDelimiter = newEntryKeyDelimiter;
        }
      }
    }

    private void CheckEnvironmentVariableOverrides()
    {
      // The variable name is "<Section>_ActiveEnvironment", built from SectionName. The base is
      // constructed with null, so SectionName is already set by this point.
      var val = Environment.GetEnvironmentVariable(string.Format("{0}_{1}", SectionName, nameof(ActiveEnvironment)));

      if (string.IsNullOrWhiteSpace(val) == false)
      {
        ActiveEnvironment = val.Trim().ToUpperInvariant();
        Console.WriteLine(string.Format("{0} setting overridden by environment variable", nameof(ActiveEnvironment)));
      }
    }
  }
}
