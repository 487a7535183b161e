using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft;
using Dralevio.Common;
using Dralevio.Configuration.Manager;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Jobs
{
	/// <summary>
	/// Changes a value of the client's configuration: sets the element at Path (element names
	/// separated by '/') of the configuration ConfigurationName (default Main) to the text Value and
	/// writes the configuration's file. The configuration manager announces the change.
	/// </summary>
	public class k_ModifyConfigClientJob : k_ClientJobBase
	{
		public const string JobName = "ModifyConfigJob";

		private readonly IConfigurationManager m_ConfigManager;

		public k_ModifyConfigClientJob(IConfigurationManager ak_ConfigManager, IEventBroker ak_Broker) : base(JobName)
		{
			Requires.NotNull(ak_ConfigManager, nameof(ak_ConfigManager));
			m_ConfigManager = ak_ConfigManager;
		}

		protected override Task<bool> RunMethod(ISuspendNextJob suspender)
		{
			string ls_Path = GetArgumentByName("Path", string.Empty, true);
			if (ls_Path.Length == 0)
				throw new k_ClientJobException(this, "Path is missing.", e_JobResult.ParameterMissing);
			if (!Arguments.TryGetValue("Value", out string ls_Value))
				throw new k_ClientJobException(this, "Value is missing.", e_JobResult.ParameterMissing);

			k_Configuration lk_Configuration;
			try
			{
				lk_Configuration = m_ConfigManager.GetConfiguration(GetArgumentByName("ConfigurationName", "Main"));
			}
			catch (KeyNotFoundException x)
			{
				throw new k_ClientJobException(this, x.Message, e_JobResult.ConfigurationError);
			}
			lk_Configuration.SetElement(ls_Path, ls_Value);
			lk_Configuration.Write();

			State = e_JobExecutionState.Finished;
			return Task.FromResult(true);
		}
	}
}
