using System.IO;
using System.Linq;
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
	}
}
