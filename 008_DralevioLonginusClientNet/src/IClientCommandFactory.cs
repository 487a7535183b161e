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
	}
}
