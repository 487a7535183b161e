using System.Collections.Generic;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Longinus.Client.Monitoring;

namespace Dralevio.Longinus.Client.Net
{
	/// <summary>Creates the commands the client sends to its server.</summary>
	public interface IClientCommandFactory
	{
		IClientCommand MachineInfoClientCommand(IEnvironmentDescription environment, IEnumerable<k_ApplicationConfiguration> applications, IBlackboardManager blackboard);
		IClientCommand AppListClientCommand(IEnumerable<k_ApplicationConfiguration> applications, IEnvironmentDescription environment);

		/// <summary>Synchronizes a blackboard class with the server; the server's values go below as_Root.</summary>
		IClientCommand SynchronizeBlackboardClientCommand(IBlackboardManager ak_Blackboard, string as_ClassName, long? al_BlackboardId, string as_Root);
	}
}
