using System.Threading.Tasks;
using Microsoft;
using Dralevio.Common;
using Dralevio.Configuration.Manager;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Jobs
{
	/// <summary>Changes a value of the client's configuration (declared; the change is not written yet).</summary>
	public class k_ModifyConfigClientJob : k_ClientJobBase
	{
		public const string JobName = "ModifyConfigJob";

		private readonly IConfigurationManager m_ConfigManager;
		private readonly IEventBroker m_Broker;

		public k_ModifyConfigClientJob(IConfigurationManager ak_ConfigManager, IEventBroker ak_Broker) : base(JobName)
		{
			Requires.NotNull(ak_ConfigManager, nameof(ak_ConfigManager));
			m_ConfigManager = ak_ConfigManager;
			m_Broker = ak_Broker;
		}

		protected override Task<bool> RunMethod(ISuspendNextJob suspender)
		{
			throw new k_ClientJobException(this, "The configuration job is not written yet.", e_JobResult.ErrorInternal);
		}
	}
}
