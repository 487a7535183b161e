using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft;
using Newtonsoft.Json.Linq;
using Dralevio.Collections.SpecializedT;
using Dralevio.Longinus.Client.Net.WebSockets;
using SiteKiosk.Remote.Client;

namespace Dralevio.Longinus.Client.Net
{
	/// <summary>
	/// Registers the machine with the server the registration data names, over a connection of
	/// its own: the JSON-RPC request "Register" carries the data; the server answers with the
	/// machine's id and name, its GUID, the registration token (base64), the team and the web
	/// services address, which go into the client's registration. The data registered with is
	/// kept in the default registration file (JSON).
	/// </summary>
	public sealed class ClientRegistrator : IClientRegistrator
	{
		private readonly IClientRegistration mk_Registration;
		private readonly WsClient mk_Connection;
		private readonly string ms_DefaultRegistrationFile;

		/// <summary>The blackboard and the settings are the registration's business.</summary>
		public ClientRegistrator(IBlackboardManager ak_Blackboard, ILocalSettings ak_Settings, IClientRegistration ak_Registration, WsClient ak_Connection, string as_DefaultRegistrationFile)
		{
			mk_Registration = Requires.NotNull(ak_Registration, nameof(ak_Registration));
			mk_Connection = Requires.NotNull(ak_Connection, nameof(ak_Connection));
			ms_DefaultRegistrationFile = as_DefaultRegistrationFile;
		}

		/// <summary>With ab_Unregister the server also drops the registration the client holds (its GUID goes as previousGuid).</summary>
		public async Task Register(RegistrationData ak_Data, bool ab_Unregister)
		{
			Requires.NotNull(ak_Data, nameof(ak_Data));
			Requires.NotNullOrEmpty(ak_Data.HostOrIpAddress, nameof(ak_Data.HostOrIpAddress));
			ServerInfo lk_Current = mk_Registration.GetRegistrationData();
			var lk_Request = new JObject
			{
				["displayName"] = ak_Data.DisplayName,
				["folderPath"] = ak_Data.FolderPath,
				["clientVersion"] = ak_Data.ClientVersion?.ToString(),
				["timeZone"] = ak_Data.TimeZone?.Id,
				["mobile"] = ak_Data.Mobile,
				["registrationNotes"] = ak_Data.RegistrationNotes,
				["licensedFeatures"] = (long)ak_Data.LicensedFeatures,
				["existingNameBehaviour"] = (int)ak_Data.ExistingNameBehaviour,
				["userForRegistration"] = ak_Data.UserForRegistration,
				["userForUnregistration"] = ak_Data.UserForUnregistration,
				["previousGuid"] = ab_Unregister && mk_Registration.IsRegistered ? lk_Current.Guid.ToString() : null
			};
			JToken lk_Answer = await mk_Connection.RequestOnceAsync(ak_Data.HostOrIpAddress, ak_Data.Port, "Register", lk_Request).ConfigureAwait(false);

			var lk_Info = new ServerInfo(ak_Data.HostOrIpAddress, ak_Data.Port, ak_Data.ValidateServerCertificate, (int)lk_Answer["machineId"], (string)lk_Answer["machineName"],
				Guid.Parse((string)lk_Answer["guid"]), Convert.FromBase64String((string)lk_Answer["registrationToken"]), (string)lk_Answer["teamName"],
				(string)lk_Answer["teamAppRoot"], (string)lk_Answer["webServicesHost"], (int?)lk_Answer["webServicesPort"] ?? 0);
			mk_Registration.UpdateRegistrationData(lk_Info, true);

			lk_Request["server"] = ak_Data.HostOrIpAddress;
			lk_Request["port"] = ak_Data.Port;
			File.WriteAllText(ms_DefaultRegistrationFile, lk_Request.ToString());
		}
	}
}
