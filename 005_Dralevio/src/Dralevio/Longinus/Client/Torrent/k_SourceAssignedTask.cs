/*
 * Builds a torrent task from an existing one through the base constructor and tags it with a task
 * source; Source is serialized under the contract name SourceAssignedTorrentTask.
 */
using Dralevio.Longinus.Common.Torrent;
using System;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Client.Torrent
{
	[Serializable]
	[DataContract(Name = "SourceAssignedTorrentTask")]
	internal sealed class k_SourceAssignedTask : k_TorrentTask
	{
		private e_TaskSource _taskSource;

		public k_SourceAssignedTask(k_TorrentTask task, e_TaskSource taskSource) : base(task)
		{
			Source = taskSource;
		}

		[DataMember]
		public e_TaskSource Source
		{
			get => _taskSource;
			set => _taskSource = value;
		}
	}
}
