using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Services.CommEng.Internal
{
	/// <summary>
	/// This interface represents a dictionary of policy as an independent key-value containers.
	/// </summary>
	internal interface IPolicyDictionary
	{
		/// <summary>
		/// Looks up a single policy value by key; what a missing key returns is up to the
		/// implementation.
		/// </summary>
		string this[string key] { get; }
		IEnumerable<KeyValuePair<string, string>> GetEnumerable();
	}
}
