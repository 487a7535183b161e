using System.Threading.Tasks;
using Microsoft;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Jobs
{
	/// <summary>Sends the machine's information, with the applications the tracker knows.</summary>
	public class k_MachineInfoClientJob : k_ClientJobBase
	{
		public const string JobName = "MachineInfoJob";

		private readonly IEnvironmentDescription m_Environment;
		private readonly IAppTracker m_AppTracker;
		private readonly IBlackboardManager m_Blackboard;

		public k_MachineInfoClientJob(IEnvironmentDescription ak_Environment, IAppTracker ak_AppTracker, IBlackboardManager ak_Blackboard) : base(JobName)
		{
			Requires.NotNull(ak_Environment, nameof(ak_Environment));
			Requires.NotNull(ak_AppTracker, nameof(ak_AppTracker));
			Requires.NotNull(ak_Blackboard, nameof(ak_Blackboard));
			m_Environment = ak_Environment;
			m_AppTracker = ak_AppTracker;
			m_Blackboard = ak_Blackboard;
		}

		protected override async Task<bool> RunMethod(ISuspendNextJob suspender)
		{
			using (var command = Connection.CommandFactory.MachineInfoClientCommand(m_Environment, m_AppTracker.All, m_Blackboard))
			{
				await Connection.SendCommandAsync(command, SenderAddress);
			}

			State = e_JobExecutionState.Ended;
			return true;
		}
	}
}
