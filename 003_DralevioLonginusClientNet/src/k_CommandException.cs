/*
 * Base for failures of a named command. It carries an error code in HResult and a flag that tells
 * whether the connection is now invalid, and subclasses reword Description for the client or
 * server side.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dralevio.Longinus.Client.Net
{
	[Serializable]
	public class k_CommandException : ExternalException
	{
		public k_CommandException(string as_CommandName, int ai_ErrorCode, string as_ErrorMessage, bool ab_IsConnectionInvalid, Exception ak_InnerException)
			: base(as_ErrorMessage, ak_InnerException)
		{
			// Stored as HResult, which ExternalException.ErrorCode returns, so the code is read
			// back through ErrorCode.
			this.HResult       = ai_ErrorCode;
			ms_CommandName     = as_CommandName;
			IsConnectionInvalid = ab_IsConnectionInvalid;
		}

		public bool IsConnectionInvalid
		{
			get;
			private set;
		}

		public void InvalidateConnection()
		{
			// One-way: nothing sets the flag back to false.
			IsConnectionInvalid = true;
		}

		public virtual string Description
		{
			get
			{
				StringBuilder str = new StringBuilder();

				str.AppendFormat("Failed to process command '{0}': '{1}'{2}.", ms_CommandName,
													       Message, 
													       HResult == 0 ? "" : " (" + HResult.ToString() + ")");

				if (InnerException != null)
				{
					str.AppendFormat(" Error details: '{0}'.", InnerException.Message);
				}

				if (IsConnectionInvalid)
				{
					str.AppendLine();
					str.Append("The connection has been invalidated.");
				}

				return str.ToString();
			}
		}

		protected string ms_CommandName;
	}
}
