using System.Collections.Generic;
using System.Threading;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Longinus.Client.Monitoring;
using Dralevio.Longinus.Client.Screenshot;
using Dralevio.Longinus.Common;
using Longinus.Client.Net.WebSockets;
using SiteKiosk.Remote.Client.Instrumentation;

namespace Dralevio.Longinus.Client.Net
{
	/// <summary>Creates the commands the client sends to its server.</summary>
	public interface IClientCommandFactory
	{
		IClientCommand JobResultClientCommand(IClientJob ak_Job);
		IClientCommand MachineInfoClientCommand(IEnvironmentDescription environment, IEnumerable<k_ApplicationConfiguration> applications, IBlackboardManager blackboard);
		IClientCommand AppListClientCommand(IEnumerable<k_ApplicationConfiguration> applications, IEnvironmentDescription environment);

		/// <summary>Synchronizes a blackboard class with the server; the server's values go below as_Root.</summary>
		IClientCommand SynchronizeBlackboardClientCommand(IBlackboardManager ak_Blackboard, string as_ClassName, long? al_BlackboardId, string as_Root);

		IClientCommand ComponentInfoClientCommand(string as_Component, e_SoftwareQueryType ae_QueryType, IEnvironmentDescription ak_Environment);
		IClientCommand DirectoryInfoClientCommand(string as_Directory, e_DirectoryInfoDetails ae_Details, string as_SearchMask, long al_TimeBorderInSeconds, long al_CountLimit, CancellationToken ak_Cancel);
		IClientCommand DiskInfoClientCommand(bool ab_FetchVendorReleaseInfo);
		IClientCommand WmiDataClientCommand(string as_JobIdx, IEnumerable<WmiInstanceData> ak_Data);

		/// <summary>Takes a picture of the display (index from 0) at the size the properties give and sends it.</summary>
		IClientCommand ScreenshotClientCommand(IEnvironmentDescription ak_Environment, int ai_DisplayIdx, ScreenshotProperties ak_Properties, string as_JobIdx);

		/// <summary>Downloads a file of the server; once sent, the response names the local file it was written to.</summary>
		IClientCommand FileDownloadClientCommandV1(long al_FileId, long al_Offset, string as_JobIdx, out FileDownloadResponseV1 ak_Response);
	}
}
