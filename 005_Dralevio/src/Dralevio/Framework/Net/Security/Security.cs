using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;

namespace Dralevio.Framework.Net.Security
{
	/// <summary>What an accepted connection was admitted with.</summary>
	public interface ISecurityContext
	{
		ILoggerFactory LogFactory { get; }
	}

	/// <summary>A security context that holds the data of the connection it admitted.</summary>
	public abstract class SecurityContext<T> : ISecurityContext
	{
		protected SecurityContext(ILoggerFactory ak_LoggerFactory, T ak_ConnectionData)
		{
			LogFactory = ak_LoggerFactory;
			ConnectionData = ak_ConnectionData;
		}

		public ILoggerFactory LogFactory { get; }

		public T ConnectionData { get; }
	}

	/// <summary>Admits an accepted connection, or throws AuthenticationException.</summary>
	public interface ISecurityPolicy<T>
	{
		Task<ISecurityContext> AuthenticateAsync(T ak_Connection, CancellationToken ak_Token);
	}

	/// <summary>A connection was not admitted; StatusCode says why.</summary>
	public class AuthenticationException : Exception
	{
		public AuthenticationException(HttpStatusCode ae_StatusCode, string as_Message) : base(as_Message)
		{
			StatusCode = ae_StatusCode;
		}

		public HttpStatusCode StatusCode { get; }
	}

	internal static class Resources
	{
		internal const string SecurityContextIsWrongType = "The security context is not of the expected type.";
	}
}
