namespace MivoRia.Hawk.Agent.Services.CommEng.Internal.Temporary
{
	/// <summary>
	/// Commonly used fields for the proxy middleware.
	/// </summary>
	interface IHttpsForwarderPolicy
	{
		string ForwardedRequestHeaders { get; }
		string ForwardedResponseHeaders { get; }
		string Host { get; }
		string Protocol { get; }
		/// <summary>
		/// Buffer size in bytes for reading forwarded content.
		/// </summary>
		int ReadBufferSize { get; }
		/// <summary>
		/// Several subdomains travel as one string, split by SubDomainListDelimiter.
		/// </summary>
		string SubDomainList { get; }
		string SubDomainListDelimiter { get; }
	}
}
