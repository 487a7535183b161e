/*
 * Answers a component-information request by building one command from the job's arguments and the
 * environment description, then sending it back to the job's sender. RunMethod picks the query
 * type from whichever argument is present, sends the command, disposes it and then marks the job
 * Ended.
 */
using System;
using System.Threading.Tasks;

namespace Dralevio.Longinus.Client.Jobs;

using Dralevio.Common;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

public class k_ComponentInfoClientJob : k_ClientJobBase
{
    public const string JobName = "ComponentInfoJob";
    #region Fields

    private IEnvironmentDescription m_EnvironmentDescription;

    #endregion

    #region Constructors

    public k_ComponentInfoClientJob(IEnvironmentDescription ak_EnvironmentDescription) : base(JobName)
    {
        if (ak_EnvironmentDescription == null)
        {
            throw new ArgumentNullException("An environment description has to be provided.");
        }

        m_EnvironmentDescription = ak_EnvironmentDescription;
    }

    #endregion

    #region Methods

    protected override async Task<bool> RunMethod(ISuspendNextJob suspender)
    {
        var queryType = e_SoftwareQueryType.PluginAndAgent;

        // 'Type' wins when present and keeps PluginAndAgent. Only if it is missing is 'Software'
        // read, which switches to DesktopManagement. With neither argument the job fails as
        // ArgumentMissing.
        if (!Arguments.TryGetValue("Type", out string strcomp))
        {
            if (!Arguments.TryGetValue("Software", out strcomp))
            {
                throw new k_ClientJobException(this, "Mandatory parameter type could not be read.", e_JobResult.ArgumentMissing);
            }

            queryType = e_SoftwareQueryType.DesktopManagement;
        }

        using(var command = Connection.CommandFactory.ComponentInfoClientCommand(strcomp, queryType,
            m_EnvironmentDescription))
        {
            await Connection.SendCommandAsync(command, SenderAddress);
        }

        this.State = e_JobExecutionState.Ended;

        return true;
    }

    #endregion
}
