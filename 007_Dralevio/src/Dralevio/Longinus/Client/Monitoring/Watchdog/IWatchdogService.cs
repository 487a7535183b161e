using System.ServiceModel;
using Dralevio.Configuration;

namespace Dralevio.Longinus.Client.Monitoring.Watchdog
{
	/// <summary>
	/// Every operation here is a remote call, so parameter and return types must stay serializable,
	/// and renaming an operation breaks existing clients.
	/// </summary>
	[ServiceContract]
	public interface IWatchdogService
	{
		/// <summary>
		/// Adds a watchdog configuration on the server side based on the XML configuration
		/// </summary>
		[OperationContract]
		void AddConfigurationFromXml(string configurationName, string xmlConfiration);

		/// <summary>
		/// Replaces a configuration on the server side based on the XML configuration
		/// </summary>
		/// <param name="throwExceptionIfConfigurationDoesNotExist"> indicates whether we should throw an exception if there exist no configuration
		/// with the same name</param>
		[OperationContract]
		void ReplaceConfigurationUsingXml(string configurationName, string xmlConfiration, bool throwExceptionIfConfigurationDoesNotExist);

		/// <summary>
		/// Adds a watch dog configuration on the server side based on the given watchdog configuration
		/// </summary>
		[OperationContract]
		void AddConfiguration(string configurationName, k_WatchdogConfiguration watchdogConfiguration);

		/// <summary>
		/// Adds a watch dog configuration on the server side based on the given watchdog configuration
		/// </summary>
		[OperationContract]
		void AddSimpleConfiguration(string configurationName, SimpleWatchdogConfiguration simpleWatchdogConfiguration);

		/// <summary>
		/// Removes the watchdog configuration with the given name
		/// </summary>
		[OperationContract]
		bool RemoveConfiguration(string configurationName);

		/// <summary>
		/// Indicates whether the Watchdog is running
		/// </summary>
		
		[OperationContract]
		bool IsRunning();

		/// <summary>
		/// Pings the server
		/// </summary>
		/// <param name="as_Name">The as_ name.</param>
		/// <param name="ai_ProcessId">The ai_ process id.</param>
		
		[OperationContract]
		bool Ping(string as_Name,
				  int ai_ProcessId);

		/// <summary>
		/// Starts this instance.
		/// </summary>
		[OperationContract]
		void Start();

		/// <summary>
		/// Stops this instance.
		/// </summary>
		[OperationContract]
		void Stop();

		/// <summary>
		/// Suspends the Watchdog for the given interval
		/// </summary>
		/// <param name="ak_Interval">The ak_ interval.</param>
		
		[OperationContract]
		void Suspend(string configurationName, int ak_Interval);

		/// <summary>
		/// Resumes the Watchdog from suspending
		/// </summary>
		[OperationContract]
		void Resume(string configurationName);
	}

}
