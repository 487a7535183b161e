using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft;
using Dralevio.Longinus.Common.Torrent;

namespace Dralevio.Longinus.Client.Torrent
{
	/// <summary>
	/// Tool manager for torrent downloads.
	/// </summary>
	public interface ITorrentManager
	{
		/// <summary>
		/// Gets collection of all torrent tasks, wether running, stopped or completed.
		/// </summary>
		IEnumerable<k_TorrentTask> Tasks { get; }

		/// <summary>
		/// Get network port that the manager is using.
		/// </summary>
		int NetworkPort { get; }

		/// <summary>
		/// Raised everytime a state of the torrent task changes.
		/// </summary>
		event EventHandler<k_StateChangedEventArgs> StateChanged;

		/// <summary>
		/// Adds new torrent task.
		/// </summary>
		/// <param name="ak_NewTask">New task.</param>
		/// <param name="abortEvent">Event to stop the started new torrent.</param>
		void Add(k_TorrentTask ak_NewTask, EventWaitHandle abortEvent);

		/// <summary>
		/// Changes download path of selected task.
		/// </summary>
		/// <param name="as_InfoHash64">Base64 encoded InfoHash of a torrent</param>
		/// <param name="as_NewDownloadPath">New download path.</param>
		void ChangeDownloadPath(string as_InfoHash64, string as_NewDownloadPath);

		/// <summary>
		/// Gets selected torrent task.
		/// </summary>
		/// <param name="as_InfoHash64">Base64 encoded InfoHash of a torrent.</param>
		/// <returns>Task.</returns>
		k_TorrentTask Get(string as_InfoHash64);

		/// <summary>
		/// Gets state of selected torrent task.
		/// </summary>
		/// <param name="as_InfoHash64">Base64 encoded InfoHash of a torrent.</param>
		/// <returns>State.</returns>
		k_TorrentPeerState GetState(string as_InfoHash64);

		/// <summary>
		/// Removes selected torrent task.
		/// </summary>
		/// <param name="as_InfoHash64">Base64 encoded InfoHash of a torrent.</param>
		/// <returns>True if success, false if torrent was not found.</returns>
		bool Remove(string as_InfoHash64);

		/// <summary>
		/// Starts a torrent task.
		/// </summary>
		/// <param name="as_InfoHash64">Base64 encoded InfoHash of a torrent.</param>
		/// <param name="abortEvent">Event to stop the torrent.</param>
		bool Start(string as_InfoHash64, EventWaitHandle abortEvent);

		/// <summary>
		/// Stops a torrent task.
		/// </summary>
		/// <param name="as_InfoHash64">Base64 encoded InfoHash of a torrent.</param>
		/// <returns>True if success, false if torrent was not found.</returns>
		bool Stop(string as_InfoHash64);
	}
}
