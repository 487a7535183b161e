/*
 * Contract for switching the maintenance screen job on and off and reporting job sequence
 * outcomes.
 */
namespace Dralevio.Longinus.Client
{
	public interface IMaintenanceScreenJobController
	{
		void Activate();
		void Deactivate();
		void UpdateStopConditionsOrDeactivate(bool runningJobSequenceFound, bool ignoreTimeDelaying);
		void JobSequenceDetected();
		void JobSequenceFailed();
	}
}
