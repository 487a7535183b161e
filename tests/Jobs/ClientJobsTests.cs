/*
 * Sends jobs through the shared JobsClient fixture and checks both the JobResult line and the data
 * the client sent or the files it changed. Run blocks until the job's final result line appears in
 * the output, and Sent then picks the latest data line of a command, so each check reads what the
 * job just before it produced. Test files live in folders made by NewFolder, where each file holds
 * its own relative name as text, which several assertions compare against. As members of the
 * Stores collection these tests do not run in parallel with the collection's other tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Dralevio.Common.LogMessages;
using Dralevio.Longinus.Client;
using Xunit;

namespace Tests.Jobs
{
	/// <summary>The jobs of the job creator, sent by the server stand-in to the running client.</summary>
	[Collection("Stores")]
	public sealed partial class ClientJobsTests : IClassFixture<JobsClient>
	{
		private readonly JobsClient mk_Jobs;

		public ClientJobsTests(JobsClient ak_Jobs)
		{
			mk_Jobs = ak_Jobs;
		}

		/// <summary>The last line the client sent with the command's data.</summary>
		private string Sent(string as_Command) => mk_Jobs.Output.Split('\n').Last(l => l.Contains("<- machine 1 " + as_Command + " (to console): {"));

		/// <summary>
		/// Looks for the result code anywhere in the line Run returned; a successful job's final
		/// JobResult carries result "0".
		/// </summary>
		private static void Succeeded(string as_Result) => Assert.Contains("\"result\":\"0\"", as_Result);

		[Fact]
		public void DirectoryInfoJobSendsTheEntriesOfTheFolderThatMatchTheMask()
		{
			// Each file holds its own name, and of the two only shown.txt matches the *.txt mask.
			string s_Folder = mk_Jobs.NewFolder("listing", "shown.txt", "hidden.log");
			Succeeded(mk_Jobs.Run("DirectoryInfoJob", "Path", s_Folder, "searchmask", "*.txt"));
			string s_Data = Sent("DirectoryInfo");
			Assert.Contains("\"path\":\"" + s_Folder + "\"", s_Data);
			Assert.Contains("\"name\":\"shown.txt\"", s_Data);
			Assert.DoesNotContain("hidden.log", s_Data);
		}

		[Fact]
		public void DiskInfoJobSendsTheDrivesOfThisMachine()
		{
			Succeeded(mk_Jobs.Run("DiskInfoJob", "FetchVendorReleaseInfos", "true"));
			string s_Data = Sent("DiskInfo");
			// The root mount is expected as a drive named "/", as on a Linux host.
			Assert.Contains("\"name\":\"/\"", s_Data);
			Assert.Contains("\"disks\":[", s_Data);
		}

		[Fact]
		public void ComponentInfoJobSendsTheClientsComponents()
		{
			Succeeded(mk_Jobs.Run("ComponentInfoJob", "Type", "Dralevio"));
			Assert.Contains("{\"name\":\"Dralevio.Client\"", Sent("ComponentInfo"));
		}

		[Fact]
		public void SleepClientJobEndsAfterTheSeconds()
		{
			DateTime r_Start = DateTime.UtcNow;
			Succeeded(mk_Jobs.Run("SleepClientJob", "Seconds", "2"));
			// Run returns only after the final result, so the elapsed time covers the whole job.
			Assert.True(DateTime.UtcNow - r_Start >= TimeSpan.FromSeconds(2));
		}

		[Fact]
		public void FileActionJobCopiesMovesRenamesRemovesAndMakesFolders()
		{
			// The steps below run in order on the same folders; each relies on what the one before
			// left.
			string s_Source = mk_Jobs.NewFolder("actions", "a.txt", "b.TXT", "c.log", "sub/d.txt");
			string s_Target = Path.Combine(mk_Jobs.Folder, "actions-copy");

			// The mask also takes b.TXT, since matching ignores case, but not sub/d.txt, which
			// lies below the folder.
			Succeeded(mk_Jobs.Run("FileAction", "action", "cp", "source_path", s_Source + "/*.txt", "destination_path", s_Target));
			Assert.Equal(new[] { "a.txt", "b.TXT" }, Directory.GetFiles(s_Target).Select(Path.GetFileName).OrderBy(n => n));

			// A destination ending in a slash names the folder to move into.
			Succeeded(mk_Jobs.Run("FileAction", "action", "mv", "source_path", s_Source + "/c.log", "destination_path", s_Target + "/"));
			Assert.True(File.Exists(Path.Combine(s_Target, "c.log")) && !File.Exists(Path.Combine(s_Source, "c.log")));

			Succeeded(mk_Jobs.Run("FileAction", "action", "ren", "source_path", s_Source + "/sub", "destination_path", s_Source + "/renamed"));
			// The text is NewFolder's relative name, showing the file moved along with its renamed
			// folder.
			Assert.Equal("sub/d.txt", File.ReadAllText(Path.Combine(s_Source, "renamed", "d.txt")));

			Succeeded(mk_Jobs.Run("FileAction", "action", "rm", "source_path", s_Target + "/*.txt"));
			// Removing *.txt from the copy leaves only the log moved in earlier.
			Assert.Equal(new[] { "c.log" }, Directory.GetFiles(s_Target).Select(Path.GetFileName));

			Succeeded(mk_Jobs.Run("FileAction", "action", "md", "destination_path", s_Target + "/made/deeper"));
			Assert.True(Directory.Exists(Path.Combine(s_Target, "made", "deeper")));
		}

		[Fact]
		public void DeleteAllMachineLogsEmptiesTheLogDatabase()
		{
			var k_LogManager = mk_Jobs.Client.Find<ILogManager>();
			mk_Jobs.Client.Find<IMessageLog>().Notification(1, "Test", "to be deleted", null);
			Assert.NotEqual(0, k_LogManager.MessageCount);
			// The notification written above makes the count nonzero, so zero afterwards shows the
			// job deleted it.
			Succeeded(mk_Jobs.Run("DeleteAllMachineLogs"));
			Assert.Equal(0, k_LogManager.MessageCount);
		}

		[Fact]
		public void FileDownloadFromServerWritesTheFileTheServerServes()
		{
			string s_Served = Path.Combine(mk_Jobs.NewFolder("served", "served.txt"), "served.txt");
			mk_Jobs.Server.ServeFile("1A", s_Served);
			string s_Folder = mk_Jobs.NewFolder("downloads");
			// TargetPath is relative and resolved against RelativeReferenceBasis; its missing sub
			// folder is created.
			Succeeded(mk_Jobs.Run("FileDownloadFromServer", "DownloadFileIdentifier", "1A", "RelativeReferenceBasis", s_Folder, "TargetPath", "sub/got.txt"));
			Assert.Equal("served.txt", File.ReadAllText(Path.Combine(s_Folder, "sub", "got.txt")));
			// The client asked the server for the file by its id.
			Assert.Contains("FileDownload (to console): {\"fileId\":\"1A\"", mk_Jobs.Output);
		}

		[Fact]
		public void FileDownloadFromServerReplacesAFileOfAnotherChecksumAndKeepsTheFileThereWhenTheDownloadFails()
		{
			string s_Served = Path.Combine(mk_Jobs.NewFolder("checksummed", "served.txt"), "served.txt");
			mk_Jobs.Server.ServeFile("2B", s_Served);
			string s_Folder = mk_Jobs.NewFolder("replaced", "stale.txt", "kept.txt");
			// 1EDDF0C4: the CRC-32 of the served file's text, "served.txt".
			Succeeded(mk_Jobs.Run("FileDownloadFromServer", "DownloadFileIdentifier", "2B", "TargetPath", s_Folder + "/stale.txt", "OverwriteOk", "true", "OverwriteOkIfSameChecksum", "true", "DownloadChecksum", "1EDDF0C4"));
			Assert.Equal("served.txt", File.ReadAllText(Path.Combine(s_Folder, "stale.txt")));
			// 2C was never served, so the job fails; the assertion below checks the existing
			// target kept its text.
			Assert.Contains("No file with id 2C.", mk_Jobs.Run("FileDownloadFromServer", "DownloadFileIdentifier", "2C", "TargetPath", s_Folder + "/kept.txt", "OverwriteOk", "true"));
			Assert.Equal("kept.txt", File.ReadAllText(Path.Combine(s_Folder, "kept.txt")));
		}

		[Fact]
		public void UrlDownloadJobFetchesTheFilesOfTheList()
		{
			int i_Port = WebExpress.WebApplicationTests.FreePort();
			using (var k_Http = new HttpListener())
			{
				k_Http.Prefixes.Add("http://127.0.0.1:" + i_Port + "/");
				k_Http.Start();
				// Answers each request with "at " and its path until the listener stops, so every
				// saved file shows which URL it came from.
				Task.Run(() =>
				{
					while (k_Http.IsListening)
					{
						HttpListenerContext k_Context = k_Http.GetContext();
						byte[] k_Body = Encoding.UTF8.GetBytes("at " + k_Context.Request.Url.AbsolutePath);
						// Only two.txt sends a Content-Disposition name, to check the download
						// saves under that name.
						if (k_Context.Request.Url.AbsolutePath.EndsWith("two.txt"))
							k_Context.Response.AddHeader("Content-Disposition", "attachment; filename=\"second.txt\"");
						k_Context.Response.OutputStream.Write(k_Body, 0, k_Body.Length);
						k_Context.Response.Close();
					}
				});
				string s_Folder = Path.Combine(mk_Jobs.Folder, "fetched");
				// FileList is split at semicolons and each name joined to UrlBase, e.g. one.txt is
				// fetched from /files/one.txt.
				Succeeded(mk_Jobs.Run("UrlDownload", "UrlBase", "http://127.0.0.1:" + i_Port + "/files", "Destination", s_Folder, "FileList", "one.txt;two.txt"));
				Assert.Equal("at /files/one.txt", File.ReadAllText(Path.Combine(s_Folder, "one.txt")));
				Assert.Equal("at /files/two.txt", File.ReadAllText(Path.Combine(s_Folder, "second.txt")));
			}
		}

		[Fact]
		public void FileActionGlobsMatchCaseInsensitivelyAndOnlyBelowWithAFolderPart()
		{
			string s_Source = mk_Jobs.NewFolder("globs", "top.TXT", "top.log", "sub/inner.txt", "sub/deep/deeper.txt");
			string s_Flat = Path.Combine(mk_Jobs.Folder, "globs-flat"), s_Deep = Path.Combine(mk_Jobs.Folder, "globs-deep");
			// A single-level glob copies only top.TXT: case is ignored and files in sub are not
			// matched.
			Succeeded(mk_Jobs.Run("FileAction", "action", "copy", "source_path", s_Source + "/*.txt", "destination_path", s_Flat));
			Assert.Equal(new[] { "top.TXT" }, Directory.GetFiles(s_Flat, "*", SearchOption.AllDirectories).Select(Path.GetFileName));
			// The ** part reaches every depth below sub and keeps the relative folders under the
			// destination, so deeper.txt lands in deep.
			Succeeded(mk_Jobs.Run("FileAction", "action", "copy", "source_path", s_Source + "/sub/**/*.txt", "destination_path", s_Deep));
			Assert.True(File.Exists(Path.Combine(s_Deep, "inner.txt")) && File.Exists(Path.Combine(s_Deep, "deep", "deeper.txt")));
		}

		[Fact]
		public void AnExistingTargetIsReplacedOnlyWithOverwriteAndAReadOnlyFileRemovedOnlyWhenAllowed()
		{
			string s_Folder = mk_Jobs.NewFolder("flags", "new.txt", "old/new.txt");
			string s_Old = Path.Combine(s_Folder, "old", "new.txt");
			File.WriteAllText(s_Old, "old");

			// Without overwrite a copy onto an existing file is refused with GeneralError and the
			// old text stays.
			string s_Refused = mk_Jobs.Run("FileAction", "action", "cp", "source_path", s_Folder + "/new.txt", "destination_path", s_Folder + "/old/");
			Assert.Contains("\"result\":\"GeneralError\"", s_Refused);
			Assert.Equal("old", File.ReadAllText(s_Old));
			Succeeded(mk_Jobs.Run("FileAction", "action", "cp", "source_path", s_Folder + "/new.txt", "destination_path", s_Folder + "/old/", "overwrite", "1"));
			Assert.Equal("new.txt", File.ReadAllText(s_Old));

			// A read-only file is refused by rm unless allow_readonly is given.
			File.SetAttributes(s_Old, FileAttributes.ReadOnly);
			Assert.Contains("read-only", mk_Jobs.Run("FileAction", "action", "rm", "source_path", s_Old));
			Assert.True(File.Exists(s_Old));
			Succeeded(mk_Jobs.Run("FileAction", "action", "rm", "source_path", s_Old, "allow_readonly", "1"));
			Assert.False(File.Exists(s_Old));
		}

		[Theory]
		[InlineData("FileAction", "source_path=/tmp", "An action for the file action client job command is not specified")]
		[InlineData("FileAction", "action=zip", "Unknown action: zip")]
		[InlineData("FileAction", "action=rm", "Missing source_path parameter")]
		[InlineData("FileAction", "action=rm;source_path=relative/file", "The source path should not be an URL")]
		[InlineData("FileAction", "action=cp;source_path=/tmp/x", "Missing destination_path parameter")]
		[InlineData("FileAction", "action=rm;source_path=/no/such/file", "File or directory was not found.")]
		[InlineData("FileAction", "action=cp;source_path=/*.txt;destination_path=/tmp/x", "I/O-Error: Source directory is incorrect")]
		[InlineData("DirectoryInfoJob", "", "Path argument is required")]
		[InlineData("DiskInfoJob", "FetchVendorReleaseInfos=maybe", "Could not convert argument 'FetchVendorReleaseInfos' to boolean")]
		[InlineData("ComponentInfoJob", "", "Mandatory parameter type could not be read.")]
		[InlineData("SleepClientJob", "Seconds=soon", "Could not read 'Seconds' parameter!")]
		[InlineData("FileDownloadFromServer", "DownloadFileIdentifier=1A", "No valid target path")]
		[InlineData("FileDownloadFromServer", "DownloadFileIdentifier=XYZ;TargetPath=/tmp/x", "Invalid download file identifier")]
		[InlineData("UrlDownload", "Destination=/tmp/x", "Url is not specified")]
		[InlineData("UrlDownload", "UrlBase=http://127.0.0.1/", "Destination folder is not specified")]
		[InlineData("RunJob", "", "Executable is missing.")]
		[InlineData("RunJob", "Executable=sh", "The path of the executable must be absolute.")]
		[InlineData("ScreenCaptureJob", "Width=wide", "Invalid argument 'Width': a number of 0 or more is required.")]
		[InlineData("ModifyConfigJob", "Value=x", "Path is missing.")]
		[InlineData("ModifyConfigJob", "Path=a", "Value is missing.")]
		[InlineData("ModifyConfigJob", "ConfigurationName=Other;Path=a;Value=b", "There is no configuration 'Other'.")]
		[InlineData("Script", "ScriptLanguage=cobol;Script=x;TimeoutSeconds=1", "Invalid script language cobol")]
		[InlineData("Script", "ScriptLanguage=ps;TimeoutSeconds=1", "Script is missing")]
		[InlineData("Script", "ScriptLanguage=ps;Script=x;TimeoutSeconds=soon", "Invalid timeout soon; integer required.")]
		[InlineData("WindowsCmd", "", "Command is not given!")]
		[InlineData("WindowsCmd", "WindowsCmd=Hibernate", "Job threw an exception: Requested value 'Hibernate' was not found.")]
		[InlineData("Dralevio.SetConfigParam", "value=1", "configFile is missing.")]
		[InlineData("Dralevio.SetConfigParam", "configFile=CtS.Jobs.Count;value=many;type=3", "Input string was not in a correct format.")]
		[InlineData("Command", "", "ClassName is required")]
		[InlineData("CheckWMIStatus", "QueryString=SELECT * FROM Win32_Nothing", "Invalid class")]
		[InlineData("CheckWMIStatus", "QueryString=SELECT Nothing FROM Win32_OperatingSystem", "Invalid query")]
		[InlineData("CheckWMIStatusX", "ClassName=Other;PluginName=Other;QueryString=a", "Job threw an exception: Plugin not found for Other")]
		public void AJobSentWithoutAnArgumentItNeedsEndsWithTheErrorItsCodeGives(string as_Job, string as_Arguments, string as_Error)
		{
			// Splits at both separators into alternating names and values, e.g.
			// "action=rm;source_path=relative/file" gives action, rm, source_path, relative/file;
			// an empty string gives no arguments.
			string[] k_Arguments = as_Arguments.Split(new[] { ';', '=' }, StringSplitOptions.RemoveEmptyEntries);
			string s_Result = mk_Jobs.Run(as_Job, k_Arguments);
			Assert.Contains("\"state\":\"Aborted\"", s_Result);
			// No closing quote is appended, so the expected text only has to begin the error
			// message.
			Assert.Contains("\"errorMessage\":\"" + as_Error, s_Result);
		}
	}
}
