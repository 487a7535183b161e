/*
 * Command exception reported for the server side. It adds an optional interval until the next
 * connection, which Description shows in seconds.
 */
using System;
using System.Text;

namespace Dralevio.Longinus.Client.Net
{
	[Serializable]
	public class k_ServerCommandException : k_CommandException
	{
		public k_ServerCommandException(string as_CommandName, int ai_ErrorCode, string as_ErrorMessage, TimeSpan? ak_Interval, bool ab_IsConnectionInvalid, Exception ak_InnerException)
			: base(as_CommandName, ai_ErrorCode, as_ErrorMessage, ab_IsConnectionInvalid , ak_InnerException)
		{			
			mk_Interval  = ak_Interval;
		}

		/// <summary>
		/// Builds an exception that invalidates the connection, with code 0, no message text and no
		/// interval.
		/// </summary>
		private k_ServerCommandException(string as_CommandName, Exception ak_InnerException)
			: this(as_CommandName, 0, null, null, true, ak_InnerException)
		{
		}

		public TimeSpan? Interval
		{
			get { return mk_Interval; }
		}

		public override string Description
		{
			get
			{
				StringBuilder str = new StringBuilder();
				string		codeStr = HResult == 0 ? "" : " (" + HResult.ToString() + ")";

				str.AppendFormat("Server failed to process command '{0}': '{1}'{2}.", ms_CommandName, Message, codeStr);

				if (InnerException != null)
				{
					str.AppendFormat(" Error details: '{0}'.", InnerException.Message);
				}

				// Example: an interval of 90 seconds adds the line "Requested interval until next
				// connection is 90 seconds."
				if (mk_Interval != null)
				{
					str.AppendLine();
					str.AppendFormat("Requested interval until next connection is {0} seconds.", mk_Interval.Value.TotalSeconds);
				}

				if (IsConnectionInvalid)
				{
					str.AppendLine();
					str.Append("The connection has been invalidated by the server.");
				}

				return str.ToString();
			}
		}

		private TimeSpan?		mk_Interval;
	}
}
