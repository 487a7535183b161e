/*
 * Command exception raised on the client side; it only changes the Description text to say that
 * the client failed and that the client invalidated the connection.
 */
using System;
using System.Text;

namespace Dralevio.Longinus.Client.Net
{
	[Serializable]
	public class k_ClientCommandException : k_CommandException
	{
		/// <summary>
		/// Short form: error code -1, connection still valid, no inner exception.
		/// </summary>
		public k_ClientCommandException(string as_CommandName, string as_ErrorMessage)
			: this(as_CommandName, -1, as_ErrorMessage, false, null)
		{
		}

		public k_ClientCommandException(string as_CommandName, int ai_ErrorCode, string as_ErrorMessage, bool ab_IsConnectionInvalid, Exception ak_InnerException)
			: base(as_CommandName, ai_ErrorCode, as_ErrorMessage, ab_IsConnectionInvalid, ak_InnerException)
		{
		}

		public override string Description
		{
			get
			{
				StringBuilder str = new StringBuilder();
				// Example: command Ping, message timeout and code -1 give "Client failed to
				// process command 'Ping': 'timeout' (-1)." A code of 0 leaves out the bracket.
				string		codeStr = HResult == 0 ? "" : " (" + HResult.ToString() + ")";

				str.AppendFormat("Client failed to process command '{0}': '{1}'{2}.", ms_CommandName, Message, codeStr);

				if (InnerException != null)
				{
					str.AppendFormat(" Error details: '{0}'.", InnerException.Message);
				}

				if (IsConnectionInvalid)
				{
					str.AppendLine();
					str.Append("The connection has been invalidated by the client.");
				}

				return str.ToString();
			}
		}
	}
}
