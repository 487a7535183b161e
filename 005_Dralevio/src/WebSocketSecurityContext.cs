using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Hubs;
using Dralevio.Framework.Net.Security;

/// <summary>
/// Security context for use with the <see cref="WebSocketConnectionFactory"/> class.
/// </summary>
internal sealed class WebSocketSecurityContext : SecurityContext<System.Net.WebSockets.WebSocket>
{
  /// <summary>
  /// Initializes a new instance of the <see cref="WebSocketSecurityContext"/> class.
  /// </summary>
  /// <param name="loggerFactory">The <see cref="LoggerFactory"/> to use for create loggers.</param>
  /// <param name="clientData">The client data to initialize this security context with.</param>
  public WebSocketSecurityContext(LoggerFactory loggerFactory, System.Net.WebSockets.WebSocket clientData)
      : base(loggerFactory, clientData)
  {
  }
}
