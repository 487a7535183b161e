/*
 * Stores, reads and removes torrent peer states by string key in the blackboard that the manager
 * returns for one fixed prefix. Each method fetches that blackboard anew and disposes it once its
 * single operation ends, so no blackboard is held between calls.
 */
using System;
using Microsoft;
using Dralevio.Collections.SpecializedT;
using Dralevio.Longinus.Common.Torrent;

namespace Dralevio.Longinus.Client.Torrent
{
	public class TorrentClientStateManager
	{
		private readonly IBlackboardManager blackboardManager;
		private readonly string prefix;

		public TorrentClientStateManager(IBlackboardManager blackboardManager, string prefix)
		{
			Requires.NotNull(blackboardManager, nameof(blackboardManager));
			this.blackboardManager = blackboardManager;
			this.prefix = prefix;
		}

		internal void RemoveState(string key)
		{
			using (var metaBb = blackboardManager.Get(prefix))
				metaBb.Remove(key);
		}

		/// <summary>
		/// The result and value come straight from the blackboard's TryGetValue, which finishes
		/// before the blackboard is disposed.
		/// </summary>
		internal bool TryGetState(string key, out k_TorrentPeerState value)
		{
			using (var metaBb = blackboardManager.Get(prefix))
				return metaBb.TryGetValue(key, out value);
		}

		internal void SetState(string key, k_TorrentPeerState value, TimeSpan timeout)
		{
			using (var metaBb = blackboardManager.Get(prefix))
				metaBb.Set(key, value, timeout);
		}
	}
}
