/*
 * Contract for a plugin yielding named property values per instance number for a query.
 */
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.WmiExtension
{
	public interface IWmiExtensionPlugin
	{
		IEnumerable<KeyValuePair<string, object>> GetProperties(int ai_InstanceNr);
		int InstanceCount { get; }
		string Query { get; set; }
	}
}
