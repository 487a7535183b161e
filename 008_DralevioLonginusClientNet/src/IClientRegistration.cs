namespace Dralevio.Longinus.Client.Net
{
	/// <summary>
	/// The client's registration with its server: the server's address and the machine's
	/// registration data; RegistrationChanged tells of each change.
	/// </summary>
	public interface IClientRegistration
	{
		event RegistrationChangedDelegate RegistrationChanged;

		bool IsRegistered { get; }
		string HostOrIpAddress { get; }
		int Port { get; }

		ServerInfo GetRegistrationData();
		void UpdateRegistrationData(ServerInfo data, bool justRegistered);
		void SetMasterPassword(string value);
	}
}
