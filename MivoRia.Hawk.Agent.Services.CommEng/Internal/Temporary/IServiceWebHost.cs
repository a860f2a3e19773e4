using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;

namespace MivoRia.Hawk.Agent.Services.CommEng.Internal.Temporary
{
	/// <summary>
	/// This is a wrapper around IWebHost (a part of Microsoft libraries for a web host).
	/// The idea is to use extensibility mechanism (abstraction, delegation, composition) rather than deriving from IWebHost classes
	///   in order to inject another web host implementation here that is irrelevant to IWebHostBuilder.
	/// </summary>
	internal interface IServiceWebHost
	{
		/// <summary>
		/// Starts the wrapped host without blocking the caller's thread; the returned task ends when
		/// the host stops, so callers await it to serve until then.
		/// </summary>
		Task StartAsync();
	}
}
