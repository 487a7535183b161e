using Dralevio.Longinus.Common;

namespace SiteKiosk.Remote.Primitives.AutoRegistration
{
	/// <summary>
	/// The content of a login file (JSON, camel case): the server to register with and what the
	/// machine tells it about itself.
	/// </summary>
	public class MachineRegistrationData
	{
		public string ServerName { get; set; }
		public int Port { get; set; }
		public string DisplayName { get; set; }
		public string FolderPath { get; set; }
		public string Phone { get; set; }
		public PostalAddress Location { get; set; }
		public string Notes { get; set; }
		public ClientProductFeatures LicensedFeatures { get; set; }
		public bool ValidateServerCertificate { get; set; }
		public string UserForRegistration { get; set; }
		public string UserForUnregistration { get; set; }
	}

	/// <summary>Where the machine stands; no part of it is read by the client.</summary>
	public class PostalAddress
	{
	}
}
