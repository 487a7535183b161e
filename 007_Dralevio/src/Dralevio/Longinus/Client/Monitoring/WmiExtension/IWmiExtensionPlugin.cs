/*
 * Declares a plugin contract that exposes a settable query, an instance count and name-value
 * properties per instance number.
 */
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Monitoring.WmiExtension
{
	public interface IWmiExtensionPlugin
	{
		IEnumerable<KeyValuePair<string, object>> GetProperties(int ai_InstanceNr);

		int InstanceCount { get; }

		string Query { get; set; }
	}
}
