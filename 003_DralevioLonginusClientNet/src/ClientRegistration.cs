/*
 * Holds the machine's registration with the server and hands it out either as a ServerInfo or as
 * out parameters. Host, port, certificate check, web-services address, guid and token live in
 * auto-properties. Machine id, machine name, team name and team app root are read from and written
 * to the blackboard on every access. The SPuk is read lazily from local settings.
 * UpdateRegistrationData and RemoveRegistrationData change this state and then raise
 * RegistrationChanged, while the explicit service-interface registration and dial-up methods throw
 * NotSupportedException.
 */
using System;
using System.Threading;

using Microsoft;
using Dralevio.Collections.SpecializedT;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Common;
using SiteKiosk.Remote.Client;

using k_Blackboard		= Dralevio.Collections.SpecializedT.IBlackboardManager;
using k_ChangeType		= Dralevio.Longinus.Client.Net.e_RegistrationChange;


namespace Dralevio.Longinus.Client.Net
{
	using Blackboard		= Dralevio.Longinus.Common.Blackboard;
	public class ClientRegistration : IClientRegistration, IServerConnectionData, Service.IClientRegistration
	{
		public event RegistrationChangedDelegate RegistrationChanged;

		/// <summary>
		/// Only blackboard and localSettings are checked; a null machineGuid or registrationToken
		/// is allowed and leaves the instance unregistered.
		/// </summary>
		public ClientRegistration(ILocalSettings localSettings, k_Blackboard blackboard, string serverName, int port, bool validateServerCertificate, string webServicesHost, int webservicesPort, Guid? machineGuid, byte[] registrationToken)
		{
			Requires.NotNull(blackboard, "blackboard");			
			Requires.NotNull(localSettings, "localSettings");

			_localSettings			= localSettings;
			HostOrIpAddress			= serverName;
			Port					= port;
			ValidateServerCertificate	= validateServerCertificate;
			WebServicesHostOrAddress	= webServicesHost;
			WebServicesPort			= webservicesPort;
			MachineGuid			= machineGuid;
			RegistrationToken		= registrationToken;
			_blackboard				= blackboard;
		}

		public bool IsRegistered
		{
			// Both guid and token are needed, so clearing either one, as RemoveRegistrationData
			// does, makes the machine count as unregistered.
			get { return MachineGuid != null && RegistrationToken != null; }
		}

		public string HostOrIpAddress
		{ get; private set; }
		
		public int Port
		{ get; private set; }

		public bool ValidateServerCertificate
		{ get; private set; }

		public byte[] SPuk
		{
			get
			{
				// Settings are read on the first get only; the flag is set even when the read
				// returns null, so a missing value is not looked up again.
				if (!_spukInit)
				{
					_spuk = ReadSpuk();
					_spukInit = true;
				}
				return _spuk;
			}
			private set { _spuk = value; }
		}

		public byte[] RegistrationToken
		{ get; private set; }

		public Guid? MachineGuid
		{ get; private set; }

		private int MachineId
		{
			get 
			{
				int id;
				// The Local id wins unless it is missing or 0; then the StC id is used, and 0
				// comes back if neither exists. Example: Local 0 and StC 42 give 42.
				if (!_blackboard.TryGetValue(Blackboard.k_ClassPath<Blackboard.Local.MachineInfo.Id>.FN, out id) || id == 0)
				{
					if (!_blackboard.TryGetValue(Blackboard.k_ClassPath<Blackboard.StC.MachineInfo.Id>.FN, out id))
						return 0;
				}
				return id;
			}
			set 
			{
				// Writes only the Local path, which the getter prefers over StC.
				_blackboard.CmpNSetValue(Blackboard.k_ClassPath<Blackboard.Local.MachineInfo.Id>.FN, value);
			}
		}

		private string MachineName
		{
			get
			{
				string value;
				_blackboard.TryGetValue(Blackboard.k_ClassPath<Blackboard.StC.MachineInfo.Name>.FN, out value);
				return value; 
			}
			set { _blackboard.CmpNSetValue(Blackboard.k_ClassPath<Blackboard.StC.MachineInfo.Name>.FN, value); }
		}

		private string WebDavAppRoot
		{
			get
			{
				string value;
				_blackboard.TryGetValue(Blackboard.k_ClassPath<Blackboard.Local.TeamAppRoot>.FN, out value);
				return value;
			}
			set { _blackboard.CmpNSetValue(Blackboard.k_ClassPath<Blackboard.Local.TeamAppRoot>.FN, value); }
		}

		private String WebServicesHostOrAddress
		{ get; set; }

		private int WebServicesPort
		{ get; set; }

		private String TeamName
		{
			get
			{
				String value;
				_blackboard.TryGetValue(Blackboard.k_ClassPath<Blackboard.StC.TeamInfo.Name>.FN, out value);
				return value;
			}
			set { _blackboard.CmpNSetValue(Blackboard.k_ClassPath<Blackboard.StC.TeamInfo.Name>.FN, value); }
		}

		public ServerInfo GetRegistrationData()
		{
			// MachineGuid is non-null here because IsRegistered checked it, so the Guid.Empty
			// fallback is not reached on this path.
			if (IsRegistered)
				return new ServerInfo(HostOrIpAddress, Port, ValidateServerCertificate, MachineId, MachineName, MachineGuid ?? Guid.Empty, RegistrationToken, TeamName, WebDavAppRoot, WebServicesHostOrAddress, WebServicesPort);
			return ServerInfo.CreateUnregistered();
		}

		/// <summary>The registration as the programs of this machine ask for it (the kiosk plug-in).</summary>
		public void GetRegistrationData(out bool ab_IsRegistered, out string as_Servername, out int ai_Port, out int ai_WebservicesPort, out Guid machineGuid, out byte[] registrationToken)
		{
			ab_IsRegistered = IsRegistered;
			as_Servername = HostOrIpAddress;
			ai_Port = Port;
			ai_WebservicesPort = WebServicesPort;
			// An unregistered machine reports Guid.Empty, and the token it reports may be null.
			machineGuid = MachineGuid ?? Guid.Empty;
			registrationToken = RegistrationToken;
		}

		// The machine registers from its login file (AutoRegistrationComponent); nothing calls these.
		void Service.IClientRegistration.Register(string as_Username, string as_Password, string as_Servername, int ai_Port, string as_DisplayName, string as_StreetAddress, string as_City, string as_Postalcode, string as_State, string as_Country, string as_Mobile, ClientProductFeatures ae_LicensedFeatures, string as_RegistrationNotes, bool ab_ReplaceIfNameExists) => throw new NotSupportedException();
		void Service.IClientRegistration.Unregister(string as_Username, string as_Password) => throw new NotSupportedException();
		void Service.IClientRegistration.SetDialupInfo(Dralevio.Common.Net.k_DialupConnectionInfo ak_Info) => throw new NotSupportedException();
		void Service.IClientRegistration.SetDialupInfoAndAutoDial(Dralevio.Common.Net.k_DialupConnectionInfo ak_Info, bool ab_EnableAutodial) => throw new NotSupportedException();
		bool Service.IClientRegistration.TryGetDialupInfo(out Dralevio.Common.Net.k_DialupConnectionInfo ak_Info) => throw new NotSupportedException();
		bool Service.IClientRegistration.TryGetDialupInfoAndAutoDial(out Dralevio.Common.Net.k_DialupConnectionInfo ak_Info, out bool ab_EnableAutodial) => throw new NotSupportedException();

		public bool RemoveRegistrationData()
		{
			// When already unregistered, nothing is cleared and no event is raised.
			if (!IsRegistered)
				return false;

			// Only guid and token are cleared; machine id, names and team root stay on the
			// blackboard.
			MachineGuid		= null;
			RegistrationToken	= null;

			if (RegistrationChanged != null)
				RegistrationChanged(this, k_ChangeType.Unregistered);
			
			return true;
		}

		public bool TrySetSPuk(byte[] sPuk)
		{
			var isOk = true;
			try
			{
				// Stored as the LSID value under SPUK_REG_KEY_NAME, where ReadSpuk reads it; any
				// exception from the write turns into a false result.
				_localSettings.WriteBinary(SPUK_REG_KEY_NAME, "LSID", sPuk);
			}
			catch (Exception)
			{
				isOk = false;
			}
			// The field is assigned whether or not the write succeeded.
			SPuk = sPuk;
			return isOk;
		}

		void IClientRegistration.SetMasterPassword(string value)
		{
			_blackboard.CmpNSetValue(Blackboard.k_ClassPath<Blackboard.CtS.Security.MasterPassword>.FN, value);
		}

		public void UpdateRegistrationData(ServerInfo data, bool justRegistered)
		{
			Log.Trace("Updating registration data. MachineId: {0}", data.MachineId);

			// True only when an already registered machine gets a new registration; in that case
			// the MachineId write just below is skipped and done later.
			var needChangingMachineId = this.IsRegistered && justRegistered;
			
			HostOrIpAddress			= data.ServerHostOrIpAddress;
			Port						= data.ServerPort;
			ValidateServerCertificate	= data.ValidateServerCertificate;
			MachineGuid				= data.Guid;
			if (!needChangingMachineId)
				MachineId				= data.MachineId;
			MachineName				= data.MachineName;
			RegistrationToken			= data.RegistrationToken;
			WebServicesHostOrAddress	= data.WebServicesHostOrIpAddress;
			WebServicesPort			= data.WebServicesPort;
			WebDavAppRoot				= data.TeamAppRoot;
			TeamName					= data.TeamName;

			// Listeners first see Unregistered while the blackboard still holds the old machine
			// id; the calling thread then blocks for 10 seconds before the new id is written, and
			// NewRegistration follows below.
			if (needChangingMachineId)
			{
				if (RegistrationChanged != null)
					RegistrationChanged(this, k_ChangeType.Unregistered);

				Thread.Sleep(10000);
				MachineId = data.MachineId;
			}

			// Raises NewRegistration for a fresh registration, otherwise DataUpdate.
			if (RegistrationChanged != null)
				RegistrationChanged(this, justRegistered ? k_ChangeType.NewRegistration : k_ChangeType.DataUpdate);
		}

		private byte[] ReadSpuk()
		{
			return _localSettings.ReadBinary(SPUK_REG_KEY_NAME, "LSID");
		}

		private static readonly ILogger Log;
		static ClientRegistration()
		{
			Log = LoggerFactory.Default.Create("ClientRegistration");
			SPUK_REG_KEY_NAME = @"HKEY_LOCAL_MACHINE\SOFTWARE\DRALEVIO\SiteKiosk";
		}

		private readonly k_Blackboard		_blackboard;
		private byte[]			_spuk;
		private bool				_spukInit;
		private readonly ILocalSettings	_localSettings;
		private static readonly string SPUK_REG_KEY_NAME;
	}
}
