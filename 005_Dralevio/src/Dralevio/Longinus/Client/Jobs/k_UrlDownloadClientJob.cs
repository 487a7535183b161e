/*
 * Downloads a list of files from a base URL into a local folder on a background thread. RunMethod
 * reads and checks the arguments, prepares the folder (creating it, or emptying it when asked),
 * then starts I_Download and waits up to 30 s for it. The StopDownload event is shared with
 * AbortMethod. I_Download checks it before each file, after each response and between buffer
 * reads, so an abort ends the transfer at the next check. Dispose aborts and then closes the
 * event.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Common;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Jobs
{
	public class k_UrlDownloadClientJob : k_ClientJobBase, IDisposable
	{
		public const string JobName = k_JobNames.UrlDownload;
		private IEnvironmentDescription m_EnvironmentDescription;

		private string UrlBase;

		private string Destination;

		private string[] FileList;

		private bool ClearDestination;

		private bool OverwriteExisting;

		private Thread DownloadThread;

		private ManualResetEvent StopDownload;

		public k_UrlDownloadClientJob(IEnvironmentDescription ak_EnvironmentDescription) : base(k_JobNames.UrlDownload)
		{
			if (ak_EnvironmentDescription == null)
			{
				throw new ArgumentNullException("ak_EnvironmentDescription");
			}

			m_EnvironmentDescription = ak_EnvironmentDescription;
			StopDownload = new ManualResetEvent(false);
		}

		protected override Task<bool> RunMethod(ISuspendNextJob suspender)
		{
			i_GetArguments(out UrlBase, out Destination, out ClearDestination, out OverwriteExisting, out FileList);
			// Appending '/' makes relative file names resolve under the base. For example, a base
			// ending in "/files" becomes ".../files/" and the entry "sub\a.txt" is fetched as
			// ".../files/sub/a.txt".
			if (UrlBase.Length == 0 || UrlBase[UrlBase.Length - 1] != Path.AltDirectorySeparatorChar)
			{
				UrlBase += Path.AltDirectorySeparatorChar;
			}

			s_I_PrepareDestinationFolder(Destination);
			DownloadThread = new Thread(I_Download);
			DownloadThread.Start();
			// After 30 s RunMethod returns while the download goes on; I_Download sets the final
			// State itself.
			DownloadThread.Join(30000);
			return Task.FromResult(true);
		}

		protected override Task<bool> AbortMethod()
		{
			// Only a thread in the Running state is signalled and marked as interrupted.
			if (DownloadThread != null && DownloadThread.ThreadState == ThreadState.Running)
			{
				StopDownload.Set();
				DownloadThread.Join(10000);
				base.Result = e_JobResult.PermanentError;
				State = e_JobExecutionState.Error;
				base.ErrorMessage = "Interrupted";
			}

			DownloadThread = null;
			return Task.FromResult(true);
		}

		private void I_Download()
		{
			var buffer = new byte[4096];
			try
			{
				foreach (var file in FileList)
				{
					if (StopDownload.WaitOne(0))
					{
						break;
					}

					// Backslashes become '/', and leading slashes are trimmed so that the entry is
					// not treated as a host-root path. An empty entry (the default list) fetches
					// the base URL itself.
					var relativeUrl = file.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).TrimStart(Path.AltDirectorySeparatorChar);
					var response = WebRequest.Create(UrlBase + relativeUrl).GetResponse();
					try
					{
						var responseStream = response.GetResponseStream();
						try
						{
							if (StopDownload.WaitOne(0))
							{
								break;
							}

							// The local name comes from the Content-Disposition header if present,
							// otherwise from the final response URI. This means a redirect can
							// change the name.
							var fileName = null as string;
							for (var i = 0; i < response.Headers.Count; i++)
							{
								if (string.Equals(response.Headers.GetKey(i), "Content-Disposition", StringComparison.OrdinalIgnoreCase))
								{
									fileName = new System.Net.Mime.ContentDisposition(response.Headers[i]).FileName;
									break;
								}
							}

							if (fileName == null)
							{
								fileName = response.ResponseUri.LocalPath;
							}

							// Path.GetFileName drops any directories, so files from different
							// subpaths all land flat in Destination, and a later file with the
							// same name collides with an earlier one.
							var destFilePath = Path.Combine(Destination, Path.GetFileName(fileName));
							if (OverwriteExisting)
							{
								// Without OverwriteExisting, an existing target makes
								// FileMode.CreateNew throw. The catch below then ends the whole
								// job as ErrorCodeCarried.
								s_I_DeleteFile(destFilePath, true);
							}

							var fileStream = new FileStream(destFilePath, FileMode.CreateNew);
							try
							{
								int bytesRead;
								// The stop event is checked before every 4096-byte read, so an
								// abort can leave a partially written file behind.
								while (!StopDownload.WaitOne(0) && (bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
								{
									fileStream.Write(buffer, 0, bytesRead);
								}
							}
							finally
							{
								((IDisposable)fileStream)?.Dispose();
							}
						}
						finally
						{
							((IDisposable)responseStream)?.Dispose();
						}
					}
					finally
					{
						((IDisposable)response)?.Dispose();
					}
				}

				State = e_JobExecutionState.Completed;
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				// Any failure in any file stops the remaining downloads and completes the job
				// carrying an error code derived from the exception.
				base.Result = e_JobResult.ErrorCodeCarried;
				base.ErrorMessage = "Download failed: " + ex.Message;
				base.ErrorCode = GetErrorCode(ex);
				State = e_JobExecutionState.Completed;
			}
		}

		private void s_I_PrepareDestinationFolder(string FolderPath)
		{
			try
			{
				var directoryInfo = new DirectoryInfo(FolderPath);
				if (!directoryInfo.Exists)
				{
					directoryInfo.Create();
					return;
				}

				// An existing folder is emptied only on request: subfolders are deleted
				// recursively, then top-level files.
				if (ClearDestination)
				{
					var directories = directoryInfo.GetDirectories();
					foreach (var subDirectory in directories)
					{
						subDirectory.Delete(true);
					}

					var files = directoryInfo.GetFiles();
					foreach (var fileInfo in files)
					{
						fileInfo.Delete();
					}
				}
			}
			catch (Exception innerException)
			{
				throw new k_ClientJobException(this, "Unable to prepare the destination folder. Details:" + innerException.Message, e_JobResult.PermanentIoError, innerException);
			}
		}

		private static void s_I_DeleteFile(FileInfo FileToDelete, bool EraseReadOnlyAttribute)
		{
			if (FileToDelete == null)
			{
				throw new ArgumentNullException("FileToDelete");
			}

			if (!FileToDelete.Exists)
			{
				return;
			}

			// The read-only flag is cleared first because FileInfo.Delete refuses to remove
			// read-only files.
			if (EraseReadOnlyAttribute && (FileToDelete.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				FileToDelete.Attributes &= ~FileAttributes.ReadOnly;
			}

			FileToDelete.Delete();
		}

		private static void s_I_DeleteFile(string FileToDelete, bool EraseReadOnlyAttribute)
		{
			if (string.IsNullOrEmpty(FileToDelete))
			{
				throw new ArgumentNullException("FileToDelete");
			}

			s_I_DeleteFile(new FileInfo(FileToDelete), EraseReadOnlyAttribute);
		}

		private void i_GetArguments(out string _UrlBase, out string _Destination, out bool _ClearDestination, out bool _OverwriteExisting, out string[] _FileList)
		{
			_UrlBase = string.Empty;
			_Destination = string.Empty;
			_ClearDestination = false;
			_OverwriteExisting = false;
			_FileList = null;
			if (!Arguments.TryGetValue(k_JobMethodArgumentNames.UrlBase, out _UrlBase))
			{
				throw new k_ClientJobException(this, "Url is not specified", e_JobResult.TemporaryError);
			}

			try
			{
				// The Uri constructor is used only as a check: it throws for anything that is not
				// a well-formed absolute URI.
				new Uri(_UrlBase);
			}
			catch (Exception)
			{
				_UrlBase = string.Empty;
				throw new k_ClientJobException(this, "Url is invalid", e_JobResult.TemporaryError);
			}

			if (!Arguments.TryGetValue(k_JobMethodArgumentNames.Destination, out _Destination) || string.IsNullOrEmpty(_Destination = _Destination.Trim()))
			{
				throw new k_ClientJobException(this, "Destination folder is not specified", e_JobResult.TemporaryError);
			}

			// The trimmed destination is expanded through the environment description before the
			// path checks, so the checks see the final path.
			_Destination = m_EnvironmentDescription.ExpandPath(_Destination);
			if (global::PathHelper.IsRelativePath(_Destination))
			{
				throw new k_ClientJobException(this, "Destination folder can't be protected", e_JobResult.PermanentAccessDeniedError);
			}

			if (global::PathHelper.ContainsInvalidFileNameChars(_Destination))
			{
				throw new k_ClientJobException(this, "Destination folder can't be a root folder", e_JobResult.TemporaryError);
			}

			if (!Arguments.TryGetValue(k_JobMethodArgumentNames.FileList, out var fileList) || string.IsNullOrEmpty(fileList))
			{
				// A missing or empty list becomes one empty entry, which downloads the base URL
				// itself.
				_FileList = new string[] { string.Empty };
			}
			else
			{
				// Empty entries are dropped. "a.txt;;b.txt" yields two files, and ";" alone yields
				// none, so the job completes without downloading anything.
				_FileList = fileList.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			}

			if (Arguments.TryGetValue(k_JobMethodArgumentNames.ClearDestination, out var flagValue))
			{
				// Only a case-insensitive "true" enables a flag; any other value leaves it false.
				_ClearDestination = (flagValue.ToLower() == "true");
			}

			if (Arguments.TryGetValue(k_JobMethodArgumentNames.OverwriteExisting, out flagValue))
			{
				_OverwriteExisting = (flagValue.ToLower() == "true");
			}
		}

		public void Dispose()
		{
			// AbortMethod finishes synchronously, so its task is not awaited before the event is
			// closed.
			AbortMethod();
			if (StopDownload != null)
			{
				StopDownload.Close();
				StopDownload = null;
			}
		}
	}
}
