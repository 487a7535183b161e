using Microsoft;

namespace Dralevio.Longinus.Client.Jobs
{
	public partial class DeleteAllMachineLogsClientJob
	{
		public DeleteAllMachineLogsClientJob(ILogManager ak_LogManager) : base(JobName)
		{
			Requires.NotNull(ak_LogManager, nameof(ak_LogManager));
			m_LogManager = ak_LogManager;
		}
	}
}
