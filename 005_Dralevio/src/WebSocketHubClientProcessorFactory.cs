/*
 * Builds the processor for each accepted hub client by coupling the client's existing connection
 * with a new web socket connection created from the security context. Both arguments are checked
 * first, because the method casts them to those concrete types.
 */
using System.Net.WebSockets;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Hubs;
using Dralevio.Framework.Net.Security;

internal sealed class WebSocketHubClientProcessorFactory : IHubClientProcessorFactory<IHubClient>
{
  private static readonly ILogger s_log = LoggerFactory.Default.Create(nameof(WebSocketHubClientProcessorFactory));

  private readonly WebSocketConnectionFactory _connectionFactory;

  public WebSocketHubClientProcessorFactory(WebSocketConnectionFactory connectionFactory)
  {
    _connectionFactory = connectionFactory;
  }

  public IHubClientProcessor<IHubClient> Create(IHubClient client, ISecurityContext securityContext)
  {
    Requires.Argument(securityContext is WebSocketSecurityContext, nameof(securityContext), Resources.SecurityContextIsWrongType);
    Requires.Argument(client is HubClient, nameof(client), "The hub client is not a valid type.");

    WebSocketSecurityContext webSocketSecurityContext = (WebSocketSecurityContext)securityContext;

    IHubConnection hubConnection = ((HubClient)client).Connection;
    // The logger comes from the security context's factory, so the client's existing connection
    // logs through that context.
    hubConnection.Log = securityContext.LogFactory.Create($"{nameof(WebSocketHubClientProcessorFactory)}");

    // The second connection is built from the ConnectionData carried by the web socket security
    // context.
    IHubConnection webSocketConnection = _connectionFactory.Create(webSocketSecurityContext.ConnectionData, webSocketSecurityContext);

    return new HubClientProcessorCouplingTwoConnections(webSocketSecurityContext, (HubClient)client, hubConnection, webSocketConnection);
  }
}
