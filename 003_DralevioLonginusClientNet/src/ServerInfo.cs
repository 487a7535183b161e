/*
 * Holds where a machine's server and web services are reached, and how the machine is identified
 * there. Every property except ValidateServerCertificate is fixed at construction.
 * CreateUnregistered fills every field with null, zero, false or Guid.Empty.
 */
using System;

namespace Dralevio.Longinus.Client.Net
{
	/// <summary>The server a machine is registered with, and the machine's registration there.</summary>
	public class ServerInfo
	{
		public ServerInfo(string serverHostOrIpAddress, int serverPort, bool validateServerCertificate, int machineId, string machineName, Guid guid,
			byte[] registrationToken, string teamName, string teamAppRoot, string webServicesHostOrIpAddress, int webServicesPort)
		{
			ServerHostOrIpAddress = serverHostOrIpAddress;
			ServerPort = serverPort;
			ValidateServerCertificate = validateServerCertificate;
			MachineId = machineId;
			MachineName = machineName;
			Guid = guid;
			RegistrationToken = registrationToken;
			TeamName = teamName;
			TeamAppRoot = teamAppRoot;
			WebServicesHostOrIpAddress = webServicesHostOrIpAddress;
			WebServicesPort = webServicesPort;
		}

		/// <summary>The data of a machine that is not registered: no server, no id.</summary>
		public static ServerInfo CreateUnregistered()
		{
			return new ServerInfo(null, 0, false, 0, null, Guid.Empty, null, null, null, null, 0);
		}

		public string ServerHostOrIpAddress { get; }
		public int ServerPort { get; }
		/// <summary>
		/// This is the only property with a setter, so it can change after the object is built.
		/// </summary>
		public bool ValidateServerCertificate { get; set; }
		public int MachineId { get; }
		public string MachineName { get; }
		public Guid Guid { get; }
		/// <summary>
		/// The constructor stores the caller's array itself, so later changes to that array show
		/// through this property.
		/// </summary>
		public byte[] RegistrationToken { get; }
		public string TeamName { get; }
		public string TeamAppRoot { get; }
		public string WebServicesHostOrIpAddress { get; }
		public int WebServicesPort { get; }
	}
}
