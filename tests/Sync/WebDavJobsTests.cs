using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Tests.Sync
{
	/// <summary>
	/// The file sync and remote screen jobs, sent by the server stand-in to one running client: here
	/// the WebDAV jobs, against Apache's WebDAV; the relay and the torrent manager in the files beside.
	/// </summary>
	[Collection("Stores")]
	public sealed partial class SyncTests : IClassFixture<SyncClient>
	{
		private readonly SyncClient mk_Sync;

		public SyncTests(SyncClient ak_Sync)
		{
			mk_Sync = ak_Sync;
		}

		[Fact]
		public void DirectoryCopyCopiesTheFilesOfAWebDavFolder()
		{
			mk_Sync.WebDav.NewFolder("copy", "a.txt", "sub/b.txt", "sub/c.log");
			string s_Target = Path.Combine(mk_Sync.Folder, "copied");
			string s_Result = mk_Sync.Run("DIRECTORY_COPY", "source_uri", "copy/", "target_dir", s_Target, "FileOptions", "**/*.txt", "target_dir_create_subdir_by_name", "true");
			Assert.Contains("\"state\":\"Finished\",\"result\":\"0\"", s_Result);
			Assert.Equal("a.txt", File.ReadAllText(Path.Combine(s_Target, "a.txt")));
			Assert.Equal("sub/b.txt", File.ReadAllText(Path.Combine(s_Target, "sub", "b.txt")));
			Assert.False(File.Exists(Path.Combine(s_Target, "sub", "c.log")));
		}

		/// <summary>
		/// be-distribute's argument names and its "true" are hidden texts (StringLookup): the stand-in
		/// sends them under the names StringLookup gives, the numbers as text. Here: the local folder,
		/// the files (';'-separated), the separator, the destination below the team's folder, whether
		/// the files keep their folders there, and the time limit in seconds.
		/// </summary>
		private static string[] UploadArguments(string as_Folder, string as_Files, string as_Destination) => new[]
		{
			"-1482062874", as_Folder, "-1482063190", as_Files, "-1482061362", ";", "-1482063133", as_Destination, "-1482061467", "-1482058969", "-1482061628", "600"
		};

		[Fact]
		public void BeDistributeUploadsFilesToTheWebDavFolder()
		{
			string s_Folder = mk_Sync.NewFolder("upload", "a.txt", "sub/b.txt", "c.txt");
			string s_Result = mk_Sync.Run("be-distribute", UploadArguments(s_Folder, "a.txt;sub/b.txt", "up/"));
			Assert.Contains("\"state\":\"Finished\",\"result\":\"0\"", s_Result);
			Assert.Equal("a.txt", File.ReadAllText(Path.Combine(mk_Sync.WebDav.Root, "up", "a.txt")));
			Assert.Equal("sub/b.txt", File.ReadAllText(Path.Combine(mk_Sync.WebDav.Root, "up", "sub", "b.txt")));
			Assert.False(File.Exists(Path.Combine(mk_Sync.WebDav.Root, "up", "c.txt")));
		}

		[Fact]
		public void DirectoryCopySelectsByGlobsInTheTopFolderOrBelowWithAFolderPartOrByAListOfNames()
		{
			mk_Sync.WebDav.NewFolder("globs", "top.TXT", "top.log", "sub/inner.txt", "sub/deep/deeper.txt", "other/x.txt");
			string[] Copied(string as_Target, string as_Options)
			{
				string s_Target = Path.Combine(mk_Sync.Folder, as_Target);
				Assert.Contains("\"result\":\"0\"", mk_Sync.Run("DIRECTORY_COPY", "source_uri", "globs/", "target_dir", s_Target, "FileOptions", as_Options, "MatchPattern", ";", "target_dir_create_subdir_by_name", "true"));
				return Directory.GetFiles(s_Target, "*", SearchOption.AllDirectories).Select(f => f.Substring(s_Target.Length + 1)).OrderBy(f => f).ToArray();
			}
			Assert.Equal(new[] { "top.TXT" }, Copied("globs-top", "*.txt"));
			Assert.Equal(new[] { "sub/deep/deeper.txt", "sub/inner.txt", "top.log" }, Copied("globs-below", "sub/**/*.txt;*.log"));
			Assert.Equal(new[] { "other/x.txt", "top.log" }, Copied("globs-named", "top.log;other/x.txt"));
		}

		[Fact]
		public void DirectoryCopyWaitsOutsideTheSyncWindowUnlessToldToIgnoreIt()
		{
			mk_Sync.WebDav.NewFolder("window", "a.txt");
			// A window from two to three hours from now, as the server sets it (seconds since midnight, local time).
			int i_Now = (int)System.DateTime.Now.TimeOfDay.TotalSeconds;
			SetWindow((i_Now + 7200) % 86400, (i_Now + 10800) % 86400);
			try
			{
				string s_Waiting = Path.Combine(mk_Sync.Folder, "window-waiting"), s_Ignoring = Path.Combine(mk_Sync.Folder, "window-ignoring");
				string s_Idx = mk_Sync.Send("DIRECTORY_COPY", "source_uri", "window/", "target_dir", s_Waiting, "FileOptions", "a.txt");
				Assert.Contains("\"result\":\"0\"", mk_Sync.Run("DIRECTORY_COPY", "source_uri", "window/", "target_dir", s_Ignoring, "FileOptions", "a.txt", "suppress_throw_on_group_ambiguous", "true"));
				Assert.True(File.Exists(Path.Combine(s_Ignoring, "a.txt")));
				Assert.False(File.Exists(Path.Combine(s_Waiting, "a.txt")));
				mk_Sync.Send("JobControl", "job-idx", s_Idx, "command", "Abort");
				mk_Sync.Result(s_Idx, "\"state\":\"Aborted\"");
			}
			finally
			{
				SetWindow(0, 0);
			}
		}

		private void SetWindow(int ai_From, int ai_To)
		{
			foreach (var k_Bound in new[] { ("FileSyncDownloadFromSec", ai_From), ("FileSyncDownloadToSec", ai_To) })
				Assert.Contains("\"result\":\"0\"", mk_Sync.Run("Dralevio.SetConfigParam", "configFile", "StC.ContentManagement." + k_Bound.Item1, "value", k_Bound.Item2.ToString(), "type", "3"));
		}

		[Fact]
		public void AnInterruptedDirectoryCopyResumesAfterARestartAtTheFileItWasWriting()
		{
			string s_Source = mk_Sync.WebDav.NewFolder("resume", "a.txt", "c.txt");
			// Sent at 8 KiB/s, b.slow takes longer than the 10 s JobControl waits for the job it resumes:
			// the copy's end reaches the server only as a change of the resumed job's state.
			var k_Slow = new byte[106496];
			new System.Random(9).NextBytes(k_Slow);
			File.WriteAllBytes(Path.Combine(s_Source, "b.slow"), k_Slow);
			string s_Target = Path.Combine(mk_Sync.Folder, "resumed"), s_Partial = Path.Combine(s_Target, "b.slow");
			string s_Idx = mk_Sync.Send("DIRECTORY_COPY", "source_uri", "resume/", "target_dir", s_Target, "FileOptions", "a.txt;b.slow;c.txt", "MatchPattern", ";");
			SyncClient.WaitFor(() => File.Exists(s_Partial) && new FileInfo(s_Partial).Length > 0, "the start of b.slow");
			byte[] k_Before = null;
			mk_Sync.Restart(() =>
			{
				k_Before = File.ReadAllBytes(s_Partial);
				// The job file keeps the job with the index of the file it was writing.
				Assert.Contains("<Name>total_bytes</Name><Value>1</Value>", File.ReadAllText(Path.Combine(mk_Sync.Client.Data, "Jobs.xml")));
				File.WriteAllText(Path.Combine(s_Target, "a.txt"), "not fetched again");
			});
			Assert.InRange(k_Before.Length, 1, k_Slow.Length - 1);
			mk_Sync.Send("JobControl", "job-idx", s_Idx, "command", "Run");
			Assert.Contains("\"result\":\"0\"", mk_Sync.Result(s_Idx, "\"state\":\"Finished\""));
			Assert.Equal("not fetched again", File.ReadAllText(Path.Combine(s_Target, "a.txt")));
			Assert.Equal("c.txt", File.ReadAllText(Path.Combine(s_Target, "c.txt")));
			// b.slow is continued: what it held stays, what the server sends is appended.
			byte[] k_After = File.ReadAllBytes(s_Partial);
			Assert.True(k_After.Length > k_Before.Length);
			Assert.Equal(k_Before, k_After.Take(k_Before.Length));
		}

		[Fact]
		public void ADirectoryCopyAbortedDuringAFileEndsAbortedWithoutThePartOfItAlsoWhenItGoesOnPastErrors()
		{
			File.WriteAllBytes(Path.Combine(mk_Sync.WebDav.NewFolder("abort"), "b.slow"), new byte[106496]);
			string s_Target = Path.Combine(mk_Sync.Folder, "aborted"), s_Partial = Path.Combine(s_Target, "b.slow");
			string s_Idx = mk_Sync.Send("DIRECTORY_COPY", "source_uri", "abort/", "target_dir", s_Target, "FileOptions", "b.slow", "skip_existing_file_check", "true");
			SyncClient.WaitFor(() => File.Exists(s_Partial) && new FileInfo(s_Partial).Length > 0, "the start of b.slow");
			mk_Sync.Send("JobControl", "job-idx", s_Idx, "command", "Abort");
			mk_Sync.Result(s_Idx, "\"state\":\"Aborted\"");
			Assert.False(File.Exists(s_Partial));
		}

		[Fact]
		public void AnUploadAbortedDuringAFileEndsAbortedAlsoWhenItTakesErrorsForSuccess()
		{
			// The file is a pipe: the upload reads it until the test closes it. -1482061687 takes errors for success.
			string s_Pipe = Path.Combine(mk_Sync.NewFolder("to-abort"), "piped.txt");
			Process.Start(new ProcessStartInfo("mkfifo", s_Pipe) { UseShellExecute = false }).WaitForExit();
			mk_Sync.WebDav.NewFolder("abort-sent");
			string s_Idx = mk_Sync.Send("be-distribute", UploadArguments(Path.GetDirectoryName(s_Pipe), "piped.txt", "abort-sent/").Concat(new[] { "-1482061687", "-1482058969" }).ToArray());
			Task<FileStream> k_Open = Task.Run(() => new FileStream(s_Pipe, FileMode.Open, FileAccess.Write, FileShare.ReadWrite));
			Assert.True(k_Open.Wait(30000), "The upload did not open the file.");
			using (FileStream k_Pipe = k_Open.Result)
			{
				k_Pipe.Write(new byte[4096], 0, 4096);
				k_Pipe.Flush();
				mk_Sync.Run("JobControl", "job-idx", s_Idx, "command", "Abort");
			}
			mk_Sync.Result(s_Idx, "\"state\":\"Aborted\"");
		}

		[Fact]
		public void AnInterruptedUploadResumesAfterARestartWithTheFilesItHadNotSent()
		{
			string s_Local = mk_Sync.NewFolder("to-send", "first.txt", "second.txt");
			string s_Remote = mk_Sync.WebDav.NewFolder("sent");
			// The server asks a login for second.txt: the job waits (five minutes) before it tries again.
			string s_Login = Path.Combine(s_Remote, ".htaccess");
			File.WriteAllText(s_Login, "<Files \"second.txt\">\nAuthType Basic\nAuthName sent\nAuthUserFile /dev/null\nRequire valid-user\n</Files>\n");
			string s_Idx = mk_Sync.Send("be-distribute", UploadArguments(s_Local, "first.txt;second.txt", "sent/"));
			string s_Jobs = Path.Combine(mk_Sync.Client.Data, "Jobs.xml");
			SyncClient.WaitFor(() => File.Exists(s_Jobs) && File.ReadAllText(s_Jobs).Contains("<Name>-1482061113</Name><Value>0</Value>"), "the first file sent");
			mk_Sync.Restart(() =>
			{
				File.Delete(s_Login);
				File.Delete(Path.Combine(s_Remote, "first.txt"));
			});
			mk_Sync.Send("JobControl", "job-idx", s_Idx, "command", "Run");
			Assert.Contains("\"result\":\"0\"", mk_Sync.Result(s_Idx, "\"state\":\"Finished\""));
			Assert.Equal("second.txt", File.ReadAllText(Path.Combine(s_Remote, "second.txt")));
			Assert.False(File.Exists(Path.Combine(s_Remote, "first.txt")));
		}
	}
}
