using System.Net.WebSockets;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Hubs;
using Dralevio.Framework.Net.Security;

/// <summary>
/// Measures the time since the last activity.
/// </summary>
internal sealed class ActivityTimer
{
  private TimeSpan _timeoutLimit;
  private bool _resetOnTouch;
  private DateTime _idleSince;

  /// <summary>
  ///     Initializes a new instance of the <see cref="ActivityTimer" /> class.
  /// </summary>
  public ActivityTimer(TimeSpan limit, bool resetOnTouch, TimeSpan idleTime)
  {
    _idleSince = DateTime.UtcNow - idleTime;
    _resetOnTouch = resetOnTouch;
    _timeoutLimit = limit;
  }

  /// <summary>
  ///     Updates the time of the last activity.
  /// </summary>
  public void Touch()
  {
    if (_resetOnTouch)
    {
      _idleSince = DateTime.UtcNow;
    }
  }

  /// <summary>
  ///     Gets the time since the last activity.
  /// </summary>
  public TimeSpan GetIdleTime()
  {
    if (_idleSince > DateTime.UtcNow)
    {
      // Time jumped back.
      _idleSince = DateTime.UtcNow;
    }

    return DateTime.UtcNow - _idleSince;
  }

  /// <summary>
  ///     Determines whether the idle time exceeds the limit.
  /// </summary>
  public bool IsExpired()
  {
    return GetIdleTime() > _timeoutLimit;
  }
}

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
    hubConnection.Log = securityContext.LogFactory.Create($"{nameof(WebSocketHubClientProcessorFactory)}");

    IHubConnection webSocketConnection = _connectionFactory.Create(webSocketSecurityContext.ConnectionData, webSocketSecurityContext);

    return new HubClientProcessorCouplingTwoConnections(webSocketSecurityContext, (HubClient)client, hubConnection, webSocketConnection);
  }
}
