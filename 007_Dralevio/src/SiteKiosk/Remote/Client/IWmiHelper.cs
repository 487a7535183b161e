/*
 * Contract that runs a WMI query against a scope, given a maximum instance count.
 */
using System.Collections.Generic;
using SiteKiosk.Remote.Client.Instrumentation;

namespace SiteKiosk.Remote.Client
{
	public interface IWmiHelper
	{
		IEnumerable<WmiInstanceData> ExecuteQuery(string scope, string queryString, int maxInstanceCount);
	}
}
