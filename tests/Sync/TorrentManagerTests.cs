using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Dralevio.Collections.SpecializedT;
using Dralevio.Longinus.Client.Torrent;
using Dralevio.Longinus.Common.Blackboard;
using Dralevio.Longinus.Common.Torrent;
using Xunit;

namespace Tests.Sync
{
	/// <summary>The torrent manager: the server's torrent tasks, brought to the blackboard by its synchronization, taken up and checked against their metainfo.</summary>
	public sealed partial class SyncTests
	{
		private IBlackboardManager Blackboard => mk_Sync.Client.Find<IBlackboardManager>();

		/// <summary>A multi-file metainfo named as_Name of the files (path, content), with their MD5 sums (upper-case hex) when ab_Md5; its info hash (Base64) comes out.</summary>
		private static byte[] Metainfo(string as_Name, bool ab_Md5, out string as_InfoHash, params string[] ak_Files)
		{
			var k_Files = new List<object>();
			for (int i = 0; i < ak_Files.Length; i += 2)
			{
				var k_File = new SortedDictionary<string, object>(StringComparer.Ordinal) { ["length"] = (long)Encoding.UTF8.GetByteCount(ak_Files[i + 1]), ["path"] = ak_Files[i].Split('/').Cast<object>().ToList() };
				if (ab_Md5)
					k_File["md5sum"] = string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(ak_Files[i + 1])).Select(b => b.ToString("X2")));
				k_Files.Add(k_File);
			}
			var k_Info = new SortedDictionary<string, object>(StringComparer.Ordinal) { ["files"] = k_Files, ["name"] = as_Name, ["piece length"] = 16384L, ["pieces"] = string.Empty };
			as_InfoHash = Convert.ToBase64String(SHA1.Create().ComputeHash(Bencode(k_Info)));
			return Bencode(new SortedDictionary<string, object>(StringComparer.Ordinal) { ["announce"] = "http://127.0.0.1/announce", ["info"] = k_Info });
		}

		private static byte[] Bencode(object ak_Value)
		{
			switch (ak_Value)
			{
				case long l:
					return Encoding.ASCII.GetBytes("i" + l + "e");
				case string s:
					return Encoding.UTF8.GetBytes(Encoding.UTF8.GetByteCount(s) + ":" + s);
				case List<object> k_List:
					return new[] { (byte)'l' }.Concat(k_List.SelectMany(Bencode)).Concat(new[] { (byte)'e' }).ToArray();
				default:
					return new[] { (byte)'d' }.Concat(((SortedDictionary<string, object>)ak_Value).SelectMany(p => Bencode(p.Key).Concat(Bencode(p.Value)))).Concat(new[] { (byte)'e' }).ToArray();
			}
		}

		/// <summary>
		/// Has the server stand-in hold the task (StC.TorrentManager.Torrents.NAME, its console command
		/// torrent) and sends job Command, whose answer brings it to the blackboard: the manager takes
		/// it up at once.
		/// </summary>
		private void Put(string as_Name, byte[] ak_Torrent, string as_Folder, bool ab_Running, bool ab_Overwrite = true)
		{
			string s_File = Path.Combine(mk_Sync.Folder, as_Name + ".torrent");
			File.WriteAllBytes(s_File, ak_Torrent);
			Synchronize(as_Name, s_File, as_Folder, ab_Running ? "run" : "stop", ab_Overwrite);
		}

		private void Remove(string as_Name) => Synchronize(as_Name, null, null, "remove", true);

		private void Synchronize(string as_Name, string as_File, string as_Folder, string as_Action, bool ab_Overwrite)
		{
			mk_Sync.Server.Torrent(as_Name, as_File, as_Folder, as_Action, new Dictionary<string, string> { { "overwrite", ab_Overwrite.ToString() }, { "Sync", "true" } });
			Assert.Contains("\"result\":\"0\"", mk_Sync.Run("Command", "ClassName", "TorrentManager"));
		}

		private k_TorrentTask Taken(string as_InfoHash) =>
			Blackboard.TryGetValue(k_ClassPath<Local.TorrentManager.Torrents>.FP + as_InfoHash, out k_TorrentTask k_Task) ? k_Task : null;

		/// <summary>The engine's state of the torrent as the manager reports it to the server (refreshed every 15 seconds), once it has one.</summary>
		private k_TorrentPeerState State(string as_InfoHash)
		{
			k_TorrentPeerState k_State = null;
			SyncClient.WaitFor(() => Blackboard.TryGetValue(k_ClassPath<CtS.TorrentManager.Torrents>.FP + as_InfoHash, out k_State) && k_State.TorrentState != null, "the state of torrent " + as_InfoHash);
			return k_State;
		}

		[Fact]
		public void ATorrentTaskOnTheBlackboardIsTakenUpAndItsFilesCheckedAgainstTheTorrent()
		{
			byte[] k_Torrent = Metainfo("content", true, out string s_Hash, "a.txt", "alpha", "sub/b.txt", "beta", "c.txt", "gamma");
			string s_Folder = mk_Sync.NewFolder("torrent", "a.txt", "sub/b.txt", "c.txt", "stray.txt", "strays/x.txt");
			File.WriteAllText(Path.Combine(s_Folder, "a.txt"), "alpha");
			File.WriteAllText(Path.Combine(s_Folder, "sub", "b.txt"), "beta, and more");
			File.WriteAllText(Path.Combine(s_Folder, "c.txt"), "GAMMA");
			Put("content", k_Torrent, s_Folder, true);

			Assert.True(Taken(s_Hash).IsRunning);
			// The folder holds the torrent's files alone, none longer than the torrent says.
			Assert.Equal(new[] { "a.txt", "c.txt", "sub/b.txt" }, Directory.GetFiles(s_Folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(s_Folder.Length + 1)).OrderBy(f => f));
			Assert.Equal("beta", File.ReadAllText(Path.Combine(s_Folder, "sub", "b.txt")));
			// The engine finds a.txt and b.txt present; c.txt has the length but not the MD5 sum.
			k_TorrentPeerState k_State = State(s_Hash);
			Assert.Equal("content", k_State.Name);
			Assert.Equal("Downloading", k_State.TorrentState);
			Assert.Equal(9.0 / 14, k_State.Progress, 3);
		}

		[Fact]
		public void ATaskFollowsTheServersRunningStateAndIsDroppedWhenTheServerRemovesIt()
		{
			byte[] k_Torrent = Metainfo("switched", false, out string s_Hash, "one.txt", "one.txt");
			string s_Folder = mk_Sync.NewFolder("switched", "one.txt");
			Put("switched", k_Torrent, s_Folder, false);
			Assert.False(Taken(s_Hash).IsRunning);
			Put("switched", k_Torrent, s_Folder, true);
			Assert.True(Taken(s_Hash).IsRunning);
			Assert.Contains(mk_Sync.Client.Find<ITorrentManager>().Tasks, t => t.DownloadDir == s_Folder);
			Remove("switched");
			Assert.Null(Taken(s_Hash));
			Assert.DoesNotContain(mk_Sync.Client.Find<ITorrentManager>().Tasks, t => t.DownloadDir == s_Folder);
		}

		[Fact]
		public void ATaskIsRefusedWhenItsTorrentIsNoMetainfoOrItWouldOverwriteFilesUnlessAllowed()
		{
			int i_Tasks = mk_Sync.Client.Find<ITorrentManager>().Tasks.Count();
			try
			{
				Put("broken", Encoding.ASCII.GetBytes("d4:infoi3ee"), mk_Sync.NewFolder("broken"), true);
				Assert.Equal(i_Tasks, mk_Sync.Client.Find<ITorrentManager>().Tasks.Count());
			}
			finally
			{
				Remove("broken");
			}
			byte[] k_Torrent = Metainfo("kept", false, out string s_Hash, "kept.txt", "new");
			string s_Folder = mk_Sync.NewFolder("kept", "kept.txt");
			Put("kept", k_Torrent, s_Folder, true, false);
			Assert.Null(Taken(s_Hash));
			Assert.Equal("kept.txt", File.ReadAllText(Path.Combine(s_Folder, "kept.txt")));
			Put("kept", k_Torrent, s_Folder, true);
			Assert.NotNull(Taken(s_Hash));
		}
	}
}
