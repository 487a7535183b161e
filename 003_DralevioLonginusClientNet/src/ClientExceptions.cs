/*
 * Declares four client exception types that add nothing of their own: each takes only a message
 * and passes it to k_ClientExceptionBase, so callers can tell registration, login and encryption
 * failures apart by type alone.
 */
namespace Dralevio.Longinus.Client.Net
{
	public class k_NotRegisteredException : k_ClientExceptionBase
	{
		public k_NotRegisteredException(string as_Message)
			: base(as_Message)
		{ }
	}

	public class k_RegistrationFailedException : k_ClientExceptionBase
	{
		public k_RegistrationFailedException(string as_Message)
			: base(as_Message)
		{ }
	}

	public class k_LoginException : k_ClientExceptionBase
	{
		public k_LoginException(string as_Message)
			: base(as_Message)
		{ }
	}

	public class k_EncryptionException : k_ClientExceptionBase
	{
		public k_EncryptionException(string as_Message)
			: base(as_Message)
		{ }
	}
}
