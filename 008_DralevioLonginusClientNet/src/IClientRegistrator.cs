using System;
using System.Threading.Tasks;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Net;
using SiteKiosk.Remote.Primitives.AutoRegistration;

namespace Dralevio.Longinus.Client.Net
{
	/// <summary>Registers the machine with a server; the registration then holds the server's data.</summary>
	public interface IClientRegistrator
	{
		/// <summary>
		/// Registers with the server the data names; ab_Unregister lets the new registration take
		/// the place of one the client holds.
		/// </summary>
		Task Register(RegistrationData ak_Data, bool ab_Unregister);
	}

	/// <summary>How the registration from a login file goes.</summary>
	public interface IClientAutoRegistrationStatus
	{
		bool IsLoginDataAvailable { get; }
		bool IsRegistrationRunning { get; }
		int FailCount { get; }
	}

	/// <summary>What the client connects to the server it is registered with by.</summary>
	public interface IServerConnectionData
	{
		string HostOrIpAddress { get; }
		int Port { get; }
		bool ValidateServerCertificate { get; }
		Guid? MachineGuid { get; }
		byte[] RegistrationToken { get; }
	}

	/// <summary>The server to register with and what the machine tells it about itself.</summary>
	public class RegistrationData
	{
		public string HostOrIpAddress { get; set; }
		public int Port { get; set; }
		public string DisplayName { get; set; }
		public string FolderPath { get; set; }
		public Version ClientVersion { get; set; }
		public TimeZoneInfo TimeZone { get; set; }
		public string Mobile { get; set; }
		public PostalAddress PostalAddress { get; set; }
		public string RegistrationNotes { get; set; }
		public ClientProductFeatures LicensedFeatures { get; set; }
		public e_AddMachineBehaviour ExistingNameBehaviour { get; set; }
		public bool ValidateServerCertificate { get; set; }
		public string UserForRegistration { get; set; }
		public string UserForUnregistration { get; set; }
	}
}
