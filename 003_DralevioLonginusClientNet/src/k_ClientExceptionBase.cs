using System;

namespace Dralevio.Longinus.Client.Net
{
	/// <summary>The base of the client's own exceptions.</summary>
	public class k_ClientExceptionBase : Exception
	{
		public k_ClientExceptionBase(string as_Message)
			: base(as_Message)
		{
		}

		public k_ClientExceptionBase(string as_Message, Exception ak_InnerException)
			: base(as_Message, ak_InnerException)
		{
		}
	}
}
