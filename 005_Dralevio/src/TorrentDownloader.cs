/*
 * Downloads a torrent task's files from a WebDAV server, one file at a time. Files already on disk
 * at full length are skipped. Partial files are resumed with an HTTP Range header, and failures
 * are retried, some after a ten-minute wait. Initialize must run before Start. Start runs Download
 * on a thread-pool task, and Stop or Dispose cancel it through the shared cancellation source and
 * wait for it to end. Progress is reported to the observer, through SessionState, and through a
 * per-piece byte map exposed by GetData.
 */
using Microsoft;
using MonoTorrent.Common;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.FileSync;
using Dralevio.Longinus.Client.Jobs;
using Dralevio.Longinus.Client.Torrent;
using Dralevio.Longinus.Common.Torrent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using WebDav;

internal sealed class TorrentDownloader : ITorrentJob, IDisposable
{
    public void Initialize(k_TorrentTask task, string serverUri, ITorrentTaskObserver observer, WebDavConfig webDavConfig)
    {
        Requires.NotNull(task, nameof(task));
        Requires.NotNull(observer, nameof(observer));
        Requires.NotNull(webDavConfig, nameof(webDavConfig));
        Requires.NotNullOrEmpty(serverUri, nameof(serverUri));

        m_TorrentTask = task;
        m_ServerUri = new Uri(serverUri);
        m_WebDavConfig = webDavConfig;
        m_Observer = observer;

        m_Torrent = m_TorrentTask.GetTorrent();

        // One entry per piece, sized from the highest EndPieceIndex plus one: files ending at
        // pieces 3 and 7 give a map of length 8. Max throws InvalidOperationException if the
        // torrent has no files.
        m_DownloadMap = new byte[m_Torrent.Files.Max(f => f.EndPieceIndex) + 1];

        m_State = new SessionState(0, false, false);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2012:Use ValueTasks correctly", Justification = "Boolshit")]
    private async Task Download(CancellationToken cancellationToken)
    {
        // Shared across all files, so a host-not-found error is fatal only before the first
        // response. After that, network errors are retried.
        bool hasResponse = false;

        try
        {
            m_Observer.OnStarted(this, cancellationToken);

            List<TorrentFile> downloadFiles;
            {
                downloadFiles = GetMissingFiles(out long fullSize);

                // Marks every piece covered by any missing file as pending before the first
                // transfer starts.
                VisualizeDownloadedFiles(downloadFiles, 0, downloadFiles.Count);

                if (!Directory.Exists(m_TorrentTask.DownloadDir))
                {
                    Directory.CreateDirectory(m_TorrentTask.DownloadDir);
                }
            }

            var client = m_WebDavConfig.CreateClient(m_ServerUri.ToString());

            m_Observer.OnStateChanged(this);

            for (int i = 0; i < downloadFiles.Count; ++i)
            {
                TorrentFile file = downloadFiles[i];
                // Builds the relative WebDAV path with forward slashes and no leading slash, so on
                // Windows "\dir\a.bin" becomes "dir/a.bin".
                string filePath = file.Path.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).TrimStart(Path.AltDirectorySeparatorChar);
                string fullFilePath = Path.Combine(m_TorrentTask.DownloadDir, file.Path);
                // Full URI used only in log messages and in the 404 error text; the request itself
                // uses the relative filePath.
                string fileUri = m_ServerUri.ToString().EnsureEnds(Path.AltDirectorySeparatorChar) + WebDavConfig.NormalizePath(filePath);

                // Per-file retry loop. It exits only through the break after a verified download,
                // or through an exception rethrown to the outer handlers.
                while (true)
                {
                    try
                    {
                        var parameters = new GetFileParameters
                        {
                            CancellationToken = cancellationToken
                        };

                        var targetFile = new FileInfo(fullFilePath);

                        // A non-empty local file is treated as a partial download. A 1000-byte
                        // file sends "bytes=1000-" to request the remainder.
                        bool isResuming = targetFile.Exists && targetFile.Length > 0;

                        if (isResuming)
                        {
                            parameters.Headers = new List<KeyValuePair<string, string>>
                            {
                                new("Range", $"bytes={targetFile.Length}-")
                            };
                        }

                        m_Logger.Info("Received file (IsResuming: {IsResuming}) from server: {Uri}", isResuming, fileUri);

                        using var response = await client.GetProcessedFile(filePath, parameters);

                        hasResponse = true;

                        // Failed statuses become WebDavStatusException so the catch below can
                        // choose a retry policy by status code.
                        if (!response.IsSuccessful)
                        {
                            if (response.StatusCode == 404)
                            {
                                throw new WebDavStatusException(response.StatusCode, $"Server failed to find file: {filePath}\nDescription: {response.Description}");
                            }
                            else
                            {
                                throw new WebDavStatusException(response.StatusCode, $"Server failed to send file: {filePath}\nDescription: {response.Description}");
                            }
                        }

                        using Stream stream = response.Stream;

                        m_Logger.Info("Downloading file (IsResuming: {IsResuming}) from server: {Uri}", isResuming, fileUri);
                        await DownloadFile(stream, fullFilePath, isResuming, cancellationToken).ConfigureAwait(false);

                        // Verifies the whole file when an MD5 is known. A mismatch throws
                        // OperationFailedException, which the general catch turns into
                        // delete-and-retry-at-once.
                        if (file.HasMd5() && !file.CheckMd5(new(fullFilePath), cancellationToken))
                        {
                            throw new OperationFailedException();
                        }

                        // Only the files after index i stay pending. With three missing files,
                        // after i = 0 just files 1 and 2 keep their pieces at 0.
                        VisualizeDownloadedFiles(downloadFiles, i + 1, downloadFiles.Count - i - 1);

                        m_Observer.OnStateChanged(this);

                        m_Logger.Info("Successfully downloaded file: {FilePath}", (object) fullFilePath);

                        break;
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (WebDavStatusException ex)
                    {
                        m_Logger.Info(ex, "Failed to process {FileUri}. StatusCode: {Code}", fileUri, ex.Message);

                        // Thrown from inside a catch, so the sibling general catch does not see
                        // it. It reaches the outer handler and fails the whole job.
                        if (ex.GetStatusCode() == 404)
                        {
                            throw new Exception(ex.Message + $"\nPath '{fileUri}' not found on the server.");
                        }
                        else if (ex.GetStatusCode() == 400)
                        {
                            // Sometimes previously downloaded file cannot be resumed. In this case we
                            // just delete invalid file and repeat download attempt.
                            if (File.Exists(fullFilePath))
                            {
                                File.Delete(fullFilePath);
                            }
                        }

                        // Other status codes, including 400 after the local file is deleted, wait
                        // RetryDelay and retry. Cancelling during the wait throws
                        // OperationCanceledException, which ends as OnStopped.
                        await Task.Delay(RetryDelay, cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        m_Logger.Info($"General failure: {ex.Message}");

                        // An unreachable host before any response is received ends the job instead
                        // of retrying forever. The bare throw keeps the stack trace.
                        if (!hasResponse && ex.InnerException is SocketException socketException && socketException.SocketErrorCode == SocketError.HostNotFound)
                        {
                            throw;
                        }

                        // Discards the partial file, so the next attempt starts from zero with no
                        // Range header.
                        if (File.Exists(fullFilePath))
                        {
                            File.Delete(fullFilePath);
                        }

                        // Checksum failures retry at once; other errors wait RetryDelay first.
                        if (ex is OperationFailedException)
                        {
                            continue;
                        }

                        await Task.Delay(RetryDelay, cancellationToken);
                    }
                }
            }

            m_State.SetIsComplete(true);

            m_Observer.OnStateChanged(this);

            m_Observer.OnFinished(this);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is reported as a stop, not a failure, and leaves the state flags
            // unchanged.
            m_Observer.OnStopped(this);
        }
        catch (Exception ex)
        {
            // The error is stored in the state before the observers are told, so OnStateChanged
            // and OnFailed see it.
            m_State.SetIsFailed(true);
            m_State.SetError(ex.Message);
            m_Observer.OnStateChanged(this);
            m_Observer.OnFailed(this, ex);
        }

        m_Logger.Debug("Download finished");
    }

    private List<TorrentFile> GetMissingFiles(out long fullSize)
    {
        fullSize = 0;

        var result = new List<TorrentFile>();

        foreach (var torrentFile in m_Torrent.Files)
        {
            string path = torrentFile.Path;

            // Files whose names match ".sk" through StartsWithCI are never downloaded, but their
            // length still counts toward fullSize.
            if (Path.GetFileName(path).StartsWithCI(".sk"))
            {
                fullSize += torrentFile.Length;
                continue;
            }

            var info = new FileInfo(Path.Combine(m_TorrentTask.DownloadDir, path));

            if (info.Exists)
            {
                fullSize += torrentFile.Length;

                // Only an exact length match counts as done. An existing file of any other length
                // stays in the list and is resumed.
                if (info.Length == torrentFile.Length)
                {
                    continue;
                }
            }

            result.Add(torrentFile);
        }

        return result;
    }

    private void VisualizeDownloadedFiles(List<TorrentFile> downloadFiles, int from, int count)
    {
        // Selects the half-open index range [from, from + count) of the missing-file list.
        var downloadedFiles = downloadFiles.Where((t, i) => from <= i && i < from + count).ToList();

        for (int i = 0; i < m_DownloadMap.Length; ++i)
        {
            // A piece is 0 if any pending file overlaps it, otherwise 1. A piece shared by a
            // finished file and a pending one stays 0. The cost is pieces times pending files.
            m_DownloadMap[i] = (byte)(downloadedFiles.Any(t => t.StartPieceIndex <= i && i <= t.EndPieceIndex) ? 0 : 1);
        }
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "External")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2012:Use ValueTasks correctly", Justification = "Cannot await inside while condition")]
    private async Task DownloadFile(Stream input, string filePath, bool resuming, CancellationToken cancellationToken)
    {
        // The torrent path may contain subfolders that do not yet exist locally.
        Directory.CreateDirectory(Path.GetDirectoryName(filePath));

        // OpenOrCreate does not truncate. Without resuming, the file is absent or empty, so
        // writing from offset 0 is correct.
        using var output = new FileStream(filePath, FileMode.OpenOrCreate);

        if (resuming)
        {
            // Appends after the existing bytes, matching the Range start sent to the server.
            output.Seek(0, SeekOrigin.End);
        }

        byte[] buffer = new byte[4096];

        int read;
        int totalIterations = 0;

        while ((read = await input.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
        {
            await output.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);

            var state = GetState();
            // The counter accumulates across all files and only counts bytes received in this
            // session, not bytes already on disk.
            state.SetBytesDownloaded(state.GetBytesDownloaded() + read);
            // Notifies every 5000 reads, about 20 MB (5000 × 4096 bytes) when reads fill the
            // buffer, to limit observer calls.
            if (++totalIterations % 5000 == 0)
            {
                m_Observer.OnStateChanged(this);
            }
        }
    }

    /// <summary>
    /// Binds the instance cancellation token, so Stop can cancel the running download.
    /// </summary>
    private Task DownloadWrapper() => Download(m_CancellationTokenSource.Token);

    private k_TorrentTask m_TorrentTask;

    private Task m_TaskEntryPoint = null;

    private Uri m_ServerUri = null;
    /// <summary>
    /// Cached by GetName on first use.
    /// </summary>
    private string m_InfoHash64 = null;
    private Torrent m_Torrent = null;
    private ITorrentTaskObserver m_Observer = null;
    private WebDavConfig m_WebDavConfig = null;
    private SessionState m_State = null;
    private byte[] m_DownloadMap = null;
    private readonly ILogger m_Logger;
    private readonly CancellationTokenSource m_CancellationTokenSource = new();
    /// <summary>
    /// Wait before retrying a failed file, except after a checksum mismatch.
    /// </summary>
    private static readonly TimeSpan RetryDelay = TimeSpan.FromMinutes(10);

    public TorrentDownloader(ILoggerFactory factory)
    {
        Requires.NotNull(factory, nameof(factory));
        m_Logger = factory.Create("TorrentAgent");
    }

    public string GetName()
    {
        if (string.IsNullOrEmpty(m_InfoHash64))
        {
            // Computed from the task once; later calls return the cached value.
            m_InfoHash64 = GetTask().GetTorrentInfoHash64();
        };

        return m_InfoHash64;
    }

    public SessionState GetState() => m_State;
    public k_TorrentTask GetTask() => m_TorrentTask;
    public byte[] GetData() => m_DownloadMap;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2012:Use ValueTasks correctly", Justification = "Boolshit")]
    public void Start()
    {
        // Start works once only. m_TaskEntryPoint is never cleared, so Start throws after a
        // previous run, even one that was stopped or finished.
        if (m_TaskEntryPoint is not null)
        {
            throw new InvalidOperationException("Cannot run torrent, because it is already running.");
        }

        m_TaskEntryPoint = Task.Run(DownloadWrapper);

        m_Logger.Debug("Started download {InfoHash} to {TargetPath}", GetTask().GetTorrentInfoHash64(), GetTask().DownloadDir);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2012:Use ValueTasks correctly", Justification = "Boolshit")]
    public void Stop()
    {
        // Stop before Start does nothing.
        if (m_TaskEntryPoint is null)
        {
            return;
        }

        m_CancellationTokenSource.Cancel();
        // Blocks until Download returns. Download catches cancellation itself, so OnStopped has
        // already been called on the background thread when Wait returns.
        m_TaskEntryPoint.Wait();

        m_Logger.Debug("Stopped download {InfoHash} to {TargetPath}", GetTask().GetTorrentInfoHash64(), GetTask().DownloadDir);
    }

    public void Dispose()
    {
        // Cancels and waits for any running download before the object is released.
        Stop();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Carries the HTTP status code so the retry loop can treat 404, 400 and other codes
    /// differently.
    /// </summary>
    private sealed class WebDavStatusException : Exception
    {
        private int m_StatusCode;

        public WebDavStatusException(int statusCode, string message) : base(message)
        {
            SetStatusCode(statusCode);
        }

        public int GetStatusCode() => m_StatusCode;

        public void SetStatusCode(int statusCode)
        {
            m_StatusCode = statusCode;
        }
    }
}
