using Dralevio.Collections.SpecializedT;
using Dralevio.Longinus.Common.Blackboard;
using VncServer;
using Xunit;

namespace Tests.Sync
{
	/// <summary>ActivateScreen: the client's relay between the VNC server on this machine and the repeater.</summary>
	public sealed partial class SyncTests
	{
		[Fact]
		public void ActivateScreenStartsTheRelayAndBytesPassBothWaysBetweenTheVncServerAndTheRepeater()
		{
			Assert.Contains("\"state\":\"Finished\",\"result\":\"0\"", mk_Sync.Run("ActivateScreen"));
			// The relay's listening port is read from the blackboard under TcpListenerPort.
			Assert.True(mk_Sync.Client.Find<IBlackboardManager>().TryGetValue(k_ClassPath<Local.VNC.Unwebsockify.TcpListenerPort>.FN, out int i_Port));
			using (var k_Vnc = new VncServerStandIn())
			{
				k_Vnc.Connect(i_Port);
				SyncClient.WaitFor(() => mk_Sync.Output.Contains("<- relay: RFB 003.008"), "the VNC server's greeting at the repeater");
				mk_Sync.Server.SendToRelays("from the viewer\n");
				SyncClient.WaitFor(() => k_Vnc.Received == "from the viewer\n", "the viewer's bytes at the VNC server");
			}
			SyncClient.WaitFor(() => mk_Sync.Output.Contains("relay closed"), "the relay's end at the repeater");
		}
	}
}
