using System.Threading.Tasks;
using Microsoft;
using Dralevio.Common;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Screenshot;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Jobs
{
	/// <summary>
	/// Sends a picture of the screen: of the display DisplayIndex (from 0), at Width and Height
	/// (0 or none: the display's own size).
	/// </summary>
	public class k_ScreenCaptureClientJob : k_ClientJobBase
	{
		public const string JobName = "ScreenCaptureJob";

		private readonly IEnvironmentDescription m_Environment;

		public k_ScreenCaptureClientJob(IEnvironmentDescription ak_Environment) : base(JobName)
		{
			Requires.NotNull(ak_Environment, nameof(ak_Environment));
			m_Environment = ak_Environment;
		}

		protected override async Task<bool> RunMethod(ISuspendNextJob suspender)
		{
			var lk_Properties = new ScreenshotProperties { Width = GetNumber("Width"), Height = GetNumber("Height") };
			using (var command = Connection.CommandFactory.ScreenshotClientCommand(m_Environment, GetNumber("DisplayIndex"), lk_Properties, JobIdx))
			{
				await Connection.SendCommandAsync(command, SenderAddress);
			}

			State = e_JobExecutionState.Finished;
			return true;
		}

		private int GetNumber(string as_Name)
		{
			if (!Arguments.ContainsKey(as_Name))
				return 0;
			if (!Arguments.TryGetValue(as_Name, out int li_Value) || li_Value < 0)
				throw new k_ClientJobException(this, "Invalid argument '" + as_Name + "': a number of 0 or more is required.", e_JobResult.InvalidArgumentValue);
			return li_Value;
		}
	}
}
