/*
 * Collects the Kestrel listener, timeout and certificate settings from policy entries whose keys
 * begin with "KestrelWebHost" plus the entry key delimiter, for example
 * "KestrelWebHost.HttpsListenPort". The constructor then lets an environment variable replace the
 * certificate password, decodes the password, and checks both certificate filenames. Decoding runs
 * after the override, so the variable must hold the same encoded form as the policy entry.
 */
using System;
using System.Text;
using System.Linq;

namespace MivoRia.Hawk.Agent.Services.CommEng.Internal.Temporary
{
  internal class KestrelWebHostPolicy : Policy, IKestrelWebHostPolicy
  {
    private static class Default
    {
      public const double KeepAliveTimeoutMin = 5.0;
      public const double RequestHeadersTimeoutMin = 5.0;
      public const int HttpListenPort = 0;
      public const int HttpsListenPort = 443;
      public const string ServerPfxCertificateFilename = "servercert.pfx";
      public const string ServerPfxCertificatePassword = "";
    }

    /// <summary>
    /// This property has no initializer, so it starts at 0 and the web host opens no plain HTTP
    /// port unless a policy entry sets one.
    /// </summary>
    public int HttpListenPort { get; private set; }
    public double KeepAliveTimeoutMin { get; private set; } = Default.KeepAliveTimeoutMin;
    public double RequestHeadersTimeoutMin { get; private set; } = Default.RequestHeadersTimeoutMin;
    public int HttpsListenPort { get; private set; } = Default.HttpsListenPort;
    public string ServerPfxCertificateFilenameWindows { get; private set; } = Default.ServerPfxCertificateFilename;
    public string ServerPfxCertificateFilenamePosix { get; private set; } = Default.ServerPfxCertificateFilename;
    public string ServerPfxCertificatePassword { get; private set; } = Default.ServerPfxCertificatePassword;

    public KestrelWebHostPolicy(IMicroservicePolicy microservicePolicy, IPolicyDictionary policyDictionary) : base(microservicePolicy) // Don't change signature!
    {
      PopulateProperties(policyDictionary.GetEnumerable());

      CheckEnvironmentVariableOverrides();
      DecodePassword();
      ValidatePolicySettings();
    }

    private void CheckEnvironmentVariableOverrides()
    {
      // The variable name is the section name, an underscore and the property name:
      // "KestrelWebHost_ServerPfxCertificatePassword". Values that are empty or only whitespace
      // are ignored.
      var val = Environment.GetEnvironmentVariable(string.Format("{0}_{1}", SectionName, nameof(ServerPfxCertificatePassword)));

      if (string.IsNullOrWhiteSpace(val) == false)
      {
        ServerPfxCertificatePassword = val;
        Console.WriteLine(string.Format("{0} setting overridden by envrionment variable", nameof(ServerPfxCertificatePassword)));
      }
    }

    private void DecodePassword()
    {
      //
      // Decode Base64 encoded certificate password
      //

      var b64password = ServerPfxCertificatePassword;

      // An empty password skips decoding and reaches UseHttps as the empty string.
      if (string.IsNullOrWhiteSpace(b64password))
      {
        // No password provided
        return;
      }

      // Input that is not valid Base64 throws FormatException out of the constructor, so the
      // service fails to start.
      var strBytes = Convert.FromBase64String(b64password);
      // The decoded UTF-8 text has trailing whitespace trimmed and then its characters reversed;
      // for example, "cba\n" becomes "abc".
      var strChars = Encoding.UTF8.GetString(strBytes).TrimEnd().Reverse().ToArray();

      ServerPfxCertificatePassword = new string(strChars);
    }

    private void ValidatePolicySettings()
    {
      // A policy entry can overwrite the default filename with blank text; this check rejects that
      // at construction, before the host starts.
      if (string.IsNullOrWhiteSpace(ServerPfxCertificateFilenameWindows))
      {
        throw (new InvalidOperationException(string.Format("{0}.{1} ", SectionName, nameof(ServerPfxCertificateFilenameWindows)) + 
                                             "configuration setting cannot be an empty or whitespace-only string")
              );
      }

      if (string.IsNullOrWhiteSpace(ServerPfxCertificateFilenamePosix))
      {
        throw (new InvalidOperationException(string.Format("{0}.{1} ", SectionName, nameof(ServerPfxCertificateFilenamePosix)) + 
                                             "configuration setting cannot be an empty or whitespace-only string")
              );
      }
    }
  }
}
