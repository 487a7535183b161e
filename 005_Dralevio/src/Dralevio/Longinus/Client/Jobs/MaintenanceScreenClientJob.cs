/*
 * Switches the maintenance screen on or off through the injected controller, based on a single job
 * argument, and finishes synchronously.
 */
using System.Threading.Tasks;
using Microsoft;
using NLog;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Jobs
{
    public class MaintenanceScreenClientJob : k_ClientJobBase
    {
        public const string JobName = ClientJobName.MaintenanceScreen;
        private static Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IMaintenanceScreenJobController _maintenanceScreenJobController;

        public MaintenanceScreenClientJob(IMaintenanceScreenJobController controller) : base(ClientJobName.MaintenanceScreen)
        {
            _maintenanceScreenJobController = controller;
        }

        #region Protected Methods

        protected override Task<bool> RunMethod(ISuspendNextJob suspender)
        {
            string activate;
            // Only an argument that is present and exactly 1 activates; a missing argument or any
            // other value deactivates.
            if (Arguments.TryGetValue(ClientJobArgumentName.MaintenanceScreenActivation, out activate) && activate == "1")
            {
                _maintenanceScreenJobController.Activate();
                Logger.Info("Maintenance screen has been enabled for all users.");
            }
            else
            {
                _maintenanceScreenJobController.Deactivate();
                Logger.Info("Maintenance screen has been disabled for all users. SiteKiosk was reset.");
            }
            // The job is marked Finished before a completed task is returned, so no work outlives
            // this call.
            State = e_JobExecutionState.Finished;
            return Task.FromResult(true);
        }

        #endregion
    }
}
