/*
 * Exposes one read-only IConfigurationRoot through which callers read configuration values.
 */
using Microsoft.Extensions.Configuration;

namespace MivoRia.Hawk.Agent.Services.CommEng.Internal.Temporary
{
	interface IMemoryConfigurationProvider
	{
		IConfigurationRoot ConfigurationRoot { get; }
	}
}
