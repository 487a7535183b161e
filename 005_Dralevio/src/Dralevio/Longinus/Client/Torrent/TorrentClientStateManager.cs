using System;
using Microsoft;
using Dralevio.Collections.SpecializedT;
using Dralevio.Longinus.Common.Torrent;

namespace Dralevio.Longinus.Client.Torrent
{
	public class TorrentClientStateManager
	{
		private readonly IBlackboardManager blackboardManager;
		private readonly string blackboard;

		public TorrentClientStateManager(IBlackboardManager blackboardManager, string prefix)
		{
			Requires.NotNull(blackboardManager, nameof(blackboardManager));
			this.blackboardManager = blackboardManager;
			this.blackboard = prefix;
		}

		internal void RemoveState(string key)
		{
			using (var metaBb = blackboardManager.Get(blackboard))
				metaBb.Remove(key);
		}

		internal bool TryGetState(string key, out k_TorrentPeerState value)
		{
			using (var metaBb = blackboardManager.Get(blackboard))
				return metaBb.TryGetValue(key, out value);
		}

		internal void SetState(string key, k_TorrentPeerState value, TimeSpan timeout)
		{
			using (var metaBb = blackboardManager.Get(blackboard))
				metaBb.Set(key, value, timeout);
		}
	}
}
