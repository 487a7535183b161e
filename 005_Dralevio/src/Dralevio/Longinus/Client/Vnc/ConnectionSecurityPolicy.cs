/*
 * Authenticates by opening a client WebSocket to the repeater URI and wrapping it in a
 * WebSocketSecurityContext. The connect attempt is limited to 5 seconds on top of the caller's
 * token. When certificate validation is off, a callback that accepts every certificate is
 * installed first.
 */
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Hubs;
using Dralevio.Framework.Net.Security;
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Dralevio.Longinus.Client.Vnc
{
  public class ConnectionSecurityPolicy : ISecurityPolicy<Socket>
  {
    private static ILogger mt_Logger;
    private readonly Uri mt_RepeaterUri;
    private readonly bool mt_ValidateServerCertificate;

    public ConnectionSecurityPolicy(Uri repeaterUri, bool validateServerCertificate)
    {
      mt_RepeaterUri = repeaterUri;
      mt_ValidateServerCertificate = validateServerCertificate;
    }

    static ConnectionSecurityPolicy()
    {
      mt_Logger = LoggerFactory.Default.Create("ConnectionSecurityPolicy");
    }

    public async Task<ISecurityContext> AuthenticateAsync(Socket socket, CancellationToken token)
    {
      LoggerFactory loggerFactory = LoggerFactory.Default;
      var webSocket = new ClientWebSocket();
      if (!mt_ValidateServerCertificate)
      {
        // ServicePointManager.ServerCertificateValidationCallback is a process-wide static, so
        // this assignment stays in place after the call returns.
        ServicePointManager.ServerCertificateValidationCallback = AcceptAnyCertificate;
      }
      using (var connectionTimeout = CancellationTokenSource.CreateLinkedTokenSource(token))
      {
        // Try to connect for 5 seconds only
        connectionTimeout.CancelAfter(5000);
        try
        {
          await webSocket.ConnectAsync(mt_RepeaterUri, connectionTimeout.Token);
        }
        catch (OperationCanceledException)
        {
          // Tells the two cancellations apart: the caller's own cancellation propagates unchanged,
          // while the 5-second timeout becomes an AuthenticationException with status 408.
          if (token.IsCancellationRequested)
            throw;
          else
            throw new AuthenticationException(
              HttpStatusCode.RequestTimeout,
              "Connection timeout. Repeater is not reacheable."
            );
        }
      }
      return new WebSocketSecurityContext(loggerFactory, webSocket);
    }

    internal static bool AcceptAnyCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
    {
      return true;
    }
  }
}
