/*
 * Read-only host settings: two fractional timeouts, two listen ports, and two certificate
 * filenames sharing one password.
 */
namespace MivoRia.Hawk.Agent.Services.CommEng.Internal.Temporary
{
	interface IKestrelWebHostPolicy
	{
		double KeepAliveTimeoutMin { get; }
		double RequestHeadersTimeoutMin { get; }
		int HttpListenPort { get; }
		int HttpsListenPort { get; }
		string ServerPfxCertificateFilenameWindows { get; }
		string ServerPfxCertificateFilenamePosix { get; }
		string ServerPfxCertificatePassword { get; }
	}
}
