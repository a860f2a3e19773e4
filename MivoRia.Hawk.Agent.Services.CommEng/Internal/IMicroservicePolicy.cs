/*
 * Read-only policy strings: an active environment name and two delimiters.
 */
namespace MivoRia.Hawk.Agent.Services.CommEng.Internal
{
	internal interface IMicroservicePolicy
	{
		string ActiveEnvironment { get; }
		string EntryKeyDelimiter { get; }
		string EnvironmentDelimiter { get; }
	}
}
