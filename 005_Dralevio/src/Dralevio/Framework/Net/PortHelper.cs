using System;
using System.Net;
using System.Net.Sockets;

namespace Dralevio.Framework.Net
{
	public static class PortHelper
	{
		/// <summary>
		/// Returns the first TCP port from ai_FirstPort on (ai_Count ports at most) that no
		/// listener on this machine holds.
		/// </summary>
		public static int GetNextUnusedTcpPort(int ai_FirstPort, int ai_Count)
		{
			for (int li_Port = ai_FirstPort; li_Port < ai_FirstPort + ai_Count && li_Port <= IPEndPoint.MaxPort; li_Port++)
			{
				var lk_Listener = new TcpListener(IPAddress.Any, li_Port);
				try
				{
					lk_Listener.Start();
					return li_Port;
				}
				catch (SocketException)
				{
				}
				finally
				{
					lk_Listener.Stop();
				}
			}
			throw new InvalidOperationException($"No unused TCP port from {ai_FirstPort} to {ai_FirstPort + ai_Count - 1}.");
		}
	}
}
