namespace Longinus.Client.Contracts.Monitoring
{
	/// <summary>Names the client and the programs beside it share.</summary>
	public static class ClientConstants
	{
		/// <summary>The named event set when the maintenance screen is switched on or off.</summary>
		public const string k_MaintenanceWaitHandleName = @"Global\ClientMaintenanceScreen";
	}
}
