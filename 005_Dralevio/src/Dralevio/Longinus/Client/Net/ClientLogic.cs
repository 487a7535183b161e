/*
 * Adapts a connection manager to IClientLogic. Start and Stop are idempotent: each checks
 * IsRunning first and then blocks on the manager's task with Wait.
 */
#region using directives

using Microsoft;
using Dralevio.Longinus.Common;

#endregion

namespace Dralevio.Longinus.Client.Net
{
    /// <summary/>
    public class ClientLogic : IClientLogic
    {
        private readonly IClientDefaultConnectionManager m_ClientConnection;

        /// <summary/>
        public ClientLogic(IClientDefaultConnectionManager clientConnection)
        {
            Requires.NotNull(clientConnection, nameof(clientConnection));

            m_ClientConnection = clientConnection;
        }

        /// <summary/>
        public void Stop()
        {
            // Returns immediately when not running; otherwise the calling thread blocks until
            // stopping completes, and a fault surfaces as an AggregateException.
            if(!m_ClientConnection.IsRunning)
                return;

            m_ClientConnection.Stop().Wait();
        }

        /// <summary/>
        public void Start()
        {
            // Returns immediately when already running; otherwise the call blocks until the
            // connection has started.
            if(m_ClientConnection.IsRunning)
                return;

            m_ClientConnection.Start().Wait();
        }

        /// <summary/>
        public bool IsRunning
        {
            get
            {
                return m_ClientConnection.IsRunning;
            }
        }

    }
}
