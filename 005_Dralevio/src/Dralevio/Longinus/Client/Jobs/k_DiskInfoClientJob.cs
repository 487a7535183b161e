/*
 * Answers a disk-information request by sending one command back to the job's sender. Its single
 * option says whether vendor release information is fetched.
 */
namespace Dralevio.Longinus.Client.Jobs;

using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

using System;
using System.Threading.Tasks;
using System.Xml;

public class k_DiskInfoClientJob : k_ClientJobBase
{
    public const string JobName = "DiskInfoJob";
    #region Constructors

    public k_DiskInfoClientJob() : base(JobName)
    {
    }

    #endregion

    #region Methods

    protected override async Task<bool> RunMethod(ISuspendNextJob suspender)
    {
        string fetchVendorReleaseInfoStr = GetArgumentByName("FetchVendorReleaseInfos", "false", false);

        bool fetchVendorReleaseInfo;

        try
        {
            // XmlConvert accepts only 'true', 'false', '1' or '0', ignoring surrounding
            // whitespace. Values such as 'True' or 'yes' throw, and the catch turns that into
            // InvalidArgumentValue.
            fetchVendorReleaseInfo = XmlConvert.ToBoolean(fetchVendorReleaseInfoStr);
        }
        catch(Exception)
        {
            throw new k_ClientJobException(this, "Could not convert argument 'FetchVendorReleaseInfos' to boolean", e_JobResult.InvalidArgumentValue);
        }

        using(var command = Connection.CommandFactory.DiskInfoClientCommand(fetchVendorReleaseInfo))
        {
            await Connection.SendCommandAsync(command, SenderAddress);
        }

        // The job is marked Ended only after the command has been sent and disposed.
        this.State = e_JobExecutionState.Ended;

        return true;
    }

    #endregion
}
