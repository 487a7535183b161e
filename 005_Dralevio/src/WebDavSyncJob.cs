/*
 * Downloads files from a WebDAV share into a local directory as a resumable background job.
 * RunMethod loads and checks the job arguments, prepares the target directory and starts
 * ExecuteWorker on a separate task. That task runs RunMethodTask and DownloadToFolder, which lists
 * the remote files through GetSourceFiles and GetRemoteFilesRecursively and then, for each file,
 * waits for the sync window before streaming it to disk through DownloadFile, WriteFileToDisk and
 * CopyStream. Progress (currentFileIndex and elapsedTimeOnStart) is written into Arguments by
 * SaveState and read back by LoadAndVerifyArgumentValues, so a restarted job continues at the last
 * file. AbortMethod and Dispose cancel the shared CancellationTokenSource, which every wait and
 * copy step observes.
 */
using DotNet.Globbing;
using Microsoft;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WebDav;

/// <summary>
/// Synchronizes files from a WebDAV share into a local target directory.
/// </summary>
/// <seealso cref="k_PersistentClientJobBase" />
/// <seealso cref="System.IDisposable" />
internal sealed class WebDavSyncJob :
    k_PersistentClientJobBase, IDisposable
{
    /// <summary>
    /// Pause before retrying after a WebDAV status error in DownloadToFolder, or after a 401 while
    /// listing files in GetSourceFiles.
    /// </summary>
    private static readonly TimeSpan TimeToWaitForRetryOnException = TimeSpan.FromMinutes(5);

    // Static Fields
    private static ILogger Log;

    /// <summary>
    /// Passed to the base constructor as the job type.
    /// </summary>
    public const string JobTypeName = "DIRECTORY_COPY";

    // Fields
    private IEnvironmentDescription environmentDescription;
    /// <summary>
    /// Set to true when RunMethod begins and reported through IsStartedAfterLoad.
    /// </summary>
    private bool startedAfterLoad;
    /// <summary>
    /// This field and the settings below it, up to idleTimeout, are filled by
    /// LoadAndVerifyArgumentValues, so they hold default values until RunMethod has called it.
    /// </summary>
    private string sourceUri;
    /// <summary>
    /// Read from the "FileOptions" argument. Its parts are split on patternSeparator, which is read
    /// from the "MatchPattern" argument.
    /// </summary>
    private string matchPattern;
    private string patternSeparator;
    private bool createSubdirectories;
    private bool overwriteFiles;
    /// <summary>
    /// When true, the remote listing recurses into subdirectories, and patterns are matched against
    /// full paths that start with "/".
    /// </summary>
    private bool rootedPaths;
    /// <summary>
    /// Deletes the target directory first, but only on a fresh start (currentFileIndex &lt; 0), not
    /// on a resumed run.
    /// </summary>
    private bool removeExistingFiles;
    private string targetDirectory;
    private TimeSpan timeout;
    /// <summary>
    /// When true, GetSyncWindow returns TimeWindow.Empty instead of the configured window.
    /// </summary>
    private bool ignoreSyncWindow;
    /// <summary>
    /// When true, a failed download (except 401 or a status error) is logged and counted as done,
    /// and an existing file without overwrite is skipped.
    /// </summary>
    private bool continueOnError;
    private bool idleTimeout;
    private readonly WebDavConfig webDavConfig;
    /// <summary>
    /// Index of the file whose bytes were last written. It is -1 when no progress is stored, and it
    /// is saved under the "total_bytes" argument.
    /// </summary>
    private int currentFileIndex;
    /// <summary>
    /// Set only by AbortMethod. It separates an abort from other cancellations in RunMethodTask and
    /// makes DownloadToFolder delete a partly written file.
    /// </summary>
    private bool jobHasBeenStopped;
    /// <summary>
    /// Time already spent on earlier runs. It is given to the ActivityTimer so the timeout covers
    /// restarts, and it is saved as "previous_elapsed_seconds".
    /// </summary>
    private TimeSpan elapsedTimeOnStart = TimeSpan.Zero;
    /// <summary>
    /// Shared by the worker, AbortMethod and Dispose. Dispose sets it to null, which also makes a
    /// second Dispose call a no-op.
    /// </summary>
    private CancellationTokenSource cancellation = new CancellationTokenSource();
    /// <summary>
    /// Starts as a completed task, so Dispose can Wait on it even if RunMethod never ran.
    /// </summary>
    private Task runTask = Task.CompletedTask;

    // Constructors
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="environment">Environment description.</param>
    /// <param name="webDavConfig">WebDAV configuration.</param>
    public WebDavSyncJob(IEnvironmentDescription environment, WebDavConfig webDavConfig)
        : base(JobTypeName)
    {
        // Requires.NotNull throws at construction, so later code can use both references without
        // null checks.
        Requires.NotNull(environment, nameof(environment));
        Requires.NotNull(webDavConfig, nameof(webDavConfig));

        this.environmentDescription = environment;
        this.webDavConfig = webDavConfig;
        this.startedAfterLoad = false;
    }

    // Static Constructors
    static WebDavSyncJob()
    {
        Log = LoggerFactory.Default.Create(nameof(WebDavSyncJob));
    }

    // Methods
    /// <summary>
    /// Starts the file transfer on a separate task.
    /// </summary>
    protected override async Task<bool> RunMethod(ISuspendNextJob nextJobSuspender)
    {
        try
        {
            // Set before the arguments are loaded, so the flag stays true even when loading
            // throws.
            this.startedAfterLoad = true;
            // Must run first: VerifyOrCreateTargetDirectory reads targetDirectory,
            // removeExistingFiles and currentFileIndex from the loaded arguments.
            this.LoadAndVerifyArgumentValues();
            this.State = e_JobExecutionState.Running;
            this.VerifyOrCreateTargetDirectory(this.targetDirectory);
            // StartNew with a Task-returning delegate yields a Task<Task>. Awaiting it unwraps the
            // outer task, so runTask is the inner task that covers the whole download.
            this.runTask = await Task.Factory.StartNew<Task>(this.ExecuteWorker);
            // Waits at most 10 seconds for a quick finish, then returns true whether or not the
            // download has completed. The final outcome is reported later through State, Result
            // and ErrorMessage.
            await Task.WhenAny(this.runTask, Task.Delay(TimeSpan.FromSeconds(10)));
            return true;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Pause the job execution.
    /// </summary>
    /// <returns></returns>
    protected override Task<bool> PauseMethod()
    {
        // Only changes State. It does not cancel the token, so a running transfer is not
        // interrupted by this method.
        this.State = e_JobExecutionState.Paused;
        return Task.FromResult(true);
    }

    /// <summary>
    /// Stop the job execution.
    /// </summary>
    /// <returns></returns>
    protected override Task<bool> AbortMethod()
    {
        // The IsCancellationRequested check makes a repeated abort do nothing after the first one.
        if (runTask != null && cancellation != null && !cancellation.IsCancellationRequested)
        {
            Log.Info("DirectoryCopyJob Abort signaled by higher instance");
            // Set before Cancel so that when the OperationCanceledException reaches RunMethodTask,
            // it is already classified as an abort.
            jobHasBeenStopped = true;
            cancellation.Cancel();
        }

        return Task.FromResult(true);
    }

    public override bool IsStartedAfterLoad => this.startedAfterLoad;

    /// <summary>
    /// Asynchronously executes the file transfers.
    /// </summary>
    private async Task RunMethodTask()
    {
        // Every path ends in the SaveState call after the catch blocks, so progress is persisted
        // on success, cancellation and failure alike.
        try
        {
            Log.Info("Running DirectoryCopyJob");

            await DownloadToFolder(cancellation.Token);

            this.State = e_JobExecutionState.Finished;
            Log.Info("DirectoryCopyJob finished.");
        }
        catch (OperationCanceledException)
        {

            // The first case is an abort through AbortMethod. The second is cancellation by
            // another caller such as Dispose, which leaves State unchanged. The third is a
            // cancellation exception that did not come from this job's token.
            if (jobHasBeenStopped)
            {
                Log.Info("DirectoryCopyJob canceled, ClientJob was stopped.");
                this.State = e_JobExecutionState.Aborted;
                this.ErrorMessage = "Job was aborted.";
            }
            else if (cancellation.IsCancellationRequested)
            {
                Log.Info("DirectoryCopyJob canceled while processing.");
            }
            else
            {
                Log.Info("DirectoryCopyJob waiting until next execution was canceled");
                this.Result = e_JobResult.TaskFailed;
                this.ErrorMessage = "Job was stopped because of DirectoryCopyJob stop signal";
                this.ErrorCode = 0;
                this.State = e_JobExecutionState.Finished;
            }

        }
        catch (Exception ex)
        {
            // Any other failure, such as no matching files, an expired timer or a 404, ends the
            // job as TaskFailed with the exception's message.
            Log.Info(ex, "Exception on directort copy job thread! '{0}'", ex.Message);

            this.Result = e_JobResult.TaskFailed;
            this.ErrorMessage = "Exception on thread:" + ex.Message;
            this.ErrorCode = k_ClientJobBase.GetErrorCode(ex);
            this.State = e_JobExecutionState.Finished;
        }

        // cleanup tasks
        SaveState();
    }



    /// <summary>
    /// Cancels the worker and waits for it before disposing the token source, because the worker
    /// still reads the token until it finishes.
    /// </summary>
    public void Dispose()
    {
        if (cancellation == null)
        {
            return;
        }

        cancellation.Cancel();
        runTask.Wait();

        cancellation.Dispose();
        cancellation = null;
        // Persists the final progress after the worker has stopped changing currentFileIndex.
        SaveState();

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Main transfer loop. It processes files in listing order and retries each file until it is
    /// written, skipped or an exception ends the job.
    /// </summary>
    private async Task DownloadToFolder(CancellationToken cancellationToken)
    {
        // The timer starts with elapsedTimeOnStart, so a resumed job counts toward the same
        // timeout. WaitForTransferWindow checks IsExpired on every attempt.
        var transferTimer = new ActivityTimer(timeout, idleTimeout, elapsedTimeOnStart);
        Directory.CreateDirectory(targetDirectory);

        string baseUrl = webDavConfig.GetBaseUrl();
        var propfindParameters = new PropfindParameters { CancellationToken = cancellationToken };

        using (WebDavClient webDavClient = webDavConfig.CreateClient())
        {
            // Returns relative paths without a leading "/", for example "sub/a.txt".
            var sourceFilenames = await GetSourceFiles(webDavClient, matchPattern, rootedPaths, sourceUri, patternSeparator, propfindParameters, cancellationToken);
            // An empty listing throws, and RunMethodTask then marks the job as TaskFailed.
            if (!ArrayUtil.HasElements(sourceFilenames))
            {
                throw new Exception("No matching source files found");
            }

            // set the initial FileList index to the last successfully downloaded file (only used with ClientJob Resume function)
            int i = Math.Max(0, currentFileIndex);

            // i starts at the saved index. For example, with a stored index of 3, files 0–2 are
            // skipped. File 3 is not deleted because i > currentFileIndex is false, so its partial
            // content is resumed by appending. With -1, i starts at 0 and every file goes through
            // DeleteFile.
            for (; i < sourceFilenames.Length; i++)
            {
                string sourceFileUrl = sourceFilenames[i];

                // create the full local (target) path

                var targetFile = new FileInfo(Path.Combine(targetDirectory, createSubdirectories ? sourceFileUrl : Path.GetFileName(sourceFileUrl)));

                // files after the resumed one are written from scratch
                if (i > currentFileIndex)
                {
                    // A false result means an existing file is kept because of overwrite or
                    // continueOnError settings, so the file is skipped without downloading.
                    if (!DeleteFile(targetFile, overwriteFiles, continueOnError))
                    {
                        continue;
                    }
                }

                await StopNowIfRequested(cancellationToken);

                // The path combines sourceUri with the file path, and leading slashes and
                // backslashes are trimmed because it is used relative to baseUrl, as the log lines
                // show.
                string remoteFile = string.Concat(sourceUri, WebDavConfig.NormalizePath(sourceFileUrl)).TrimStart('\\', '/');
                bool logWaiting = true;
                bool downloaded = false;

                // Retry loop for a single file. It leaves only when DownloadFile reports success
                // or when an exception propagates.
                while (!downloaded)
                {
                    // Saves progress only when the whole-second elapsed count has changed since
                    // the last save.
                    PersistCurrentProgress(transferTimer);

                    // Outside the sync window, WaitForTransferWindow has already slept 300
                    // seconds. logWaiting becomes false so the waiting message is logged once per
                    // closed period, not every 5 minutes.
                    if (!await WaitForTransferWindow(transferTimer, logWaiting, cancellationToken))
                    {
                        logWaiting = false;
                        continue;
                    }

                    try
                    {
                        WebDavStatusException statusException = null;

                        try
                        {
                            targetFile.Refresh();
                            // A non-empty local file means a previous attempt wrote data, so the
                            // request continues from its length. A zero-length file is downloaded
                            // from scratch.
                            bool resume = targetFile.Exists && targetFile.Length != 0L;
                            Log.Info("downloading file: {0} {1}", resume, baseUrl + remoteFile);

                            // False means the sync window closed mid-copy. logWaiting is reset so
                            // the next wait is logged again.
                            downloaded = await DownloadFile(transferTimer, webDavClient, i, targetFile, remoteFile, resume, cancellationToken);
                            if (downloaded)
                            {
                                Log.Info(StringLookup.qp(-1482057752) + targetFile?.ToString());
                            }
                            else
                            {
                                logWaiting = true;
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            Log.Info(ex, StringLookup.qp(-1482057740), baseUrl + remoteFile, ex.Message);
                            // The partial file is deleted only on an explicit abort. Other
                            // cancellations, such as Dispose, keep it so a later run can append to
                            // it.
                            if (jobHasBeenStopped && File.Exists(targetFile.FullName))
                            {
                                try
                                {
                                    targetFile.Delete();
                                    Log.Info(ex, StringLookup.qp(-1482057949));
                                }
                                catch (Exception)
                                {
                                }
                            }

                            throw;
                        }
                        catch (ThreadAbortException)
                        {
                            // Rethrown without deleting the target, so a partial file survives
                            // this exception type.
                            throw;
                        }
                        catch (HttpRequestException)
                        {
                            // Network failures end the job but keep the partial file.
                            throw;
                        }
                        catch (WebDavStatusException ex)
                        {
                            // Stored rather than handled here so that the status logic below runs
                            // outside the inner catch filters.
                            statusException = ex;
                        }
                        catch (Exception ex)
                        {
                            // Any other failure removes the target file before the exception ends
                            // the job.
                            Log.Debug(StringLookup.qp(-1482057968) + ex.Message);
                            if (targetFile.Exists)
                            {
                                targetFile.Delete();
                            }

                            throw;
                        }

                        if (statusException != null)
                        {
                            Log.Info(statusException, StringLookup.qp(-1482057860), baseUrl + remoteFile, StringLookup.qp(-1482058054), statusException.Message);

                            // A missing remote file is not retried. The plain Exception escapes to
                            // RunMethodTask and fails the job.
                            if (statusException.GetStatusCode() == 404)
                            {
                                throw new Exception(statusException.Message + StringLookup.qp(-1482055513) + baseUrl + remoteFile + StringLookup.qp(-1482055503));
                            }

                            // On 400 with a local file present, the file is deleted so the next
                            // loop pass requests the whole file without resume. Without a local
                            // file, the original exception is rethrown with its stack trace
                            // preserved.
                            if (statusException.GetStatusCode() == 400)
                            {
                                if (targetFile.Exists)
                                {
                                    targetFile.Delete();
                                    targetFile.Refresh();
                                }
                                else
                                {
                                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(statusException).Throw();
                                }
                            }

                            // Other status codes, and a 400 after deletion, wait 5 minutes and
                            // then retry the same file.
                            await StopNowIfRequested(TimeToWaitForRetryOnException, cancellationToken);
                        }
                    }
                    finally
                    {
                        // Runs after every attempt, including failed ones, so the stored elapsed
                        // time and index match what has been written.
                        elapsedTimeOnStart = transferTimer.GetIdleTime();
                        SaveState();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the file is complete or its failure was tolerated through continueOnError.
    /// Returns false only when CopyStream stops because the sync window closed.
    /// </summary>
    private async Task<bool> DownloadFile(
        ActivityTimer transferTimer,
        WebDavClient client,
        int fileIndex,
        FileInfo targetFile,
        string remoteFile,
        bool resume,
        CancellationToken cancellationToken)
    {
        var parameters = new GetFileParameters { CancellationToken = cancellationToken };
        // When resuming, one extra request header is built from the local file's current length,
        // so the server is asked for the remaining bytes.
        if (resume)
        {
            parameters.Headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(StringLookup.qp(-1482055105), StringLookup.qp(-1482055157) + targetFile.Length.ToString() + StringLookup.qp(-1482055164))
            };
        }

        try
        {
            using (WebDavStreamResponse response = await client.GetProcessedFile(remoteFile, parameters))
            {
                if (!response.IsSuccessful)
                {
                    // A 401 always throws, even with continueOnError. Otherwise the error is
                    // logged and the file is reported as done, so the loop moves on.
                    if (!continueOnError || response.StatusCode == 401)
                    {
                        // Both branches throw WebDavStatusException with the response's code.
                        // DownloadToFolder branches on that code, not on the message.
                        if (response.StatusCode == 404)
                        {
                            throw new WebDavStatusException(response.StatusCode, StringLookup.qp(-1482055084) + remoteFile + ": " + response.Description);
                        }

                        throw new WebDavStatusException(response.StatusCode, StringLookup.qp(-1482055270) + remoteFile + ": " + response.Description);
                    }

                    Log.Info(StringLookup.qp(-1482058296), remoteFile, response.StatusCode, response.Description);
                    return true;
                }

                using (var stream = response.Stream)
                {
                    Log.Info(StringLookup.qp(-1482058490), resume, targetFile);
                    // Needed when createSubdirectories puts remote subpaths under targetDirectory.
                    Directory.CreateDirectory(targetFile.DirectoryName);

                    return await WriteFileToDisk(transferTimer, fileIndex, targetFile, resume, stream, cancellationToken);
                }
            }
        }
        catch (WebDavStatusException)
        {
            // Status errors bypass the continueOnError handling below and reach the retry logic in
            // DownloadToFolder.
            throw;
        }
        catch (Exception ex)
        {
            // Cancellation is always rethrown, so an abort still works when continueOnError is
            // set.
            if (!continueOnError || ex is OperationCanceledException)
            {
                throw;
            }

            Log.Info(StringLookup.qp(-1482058419), targetFile.FullName, ex.Message);
        }

        return true;
    }

    /// <summary>
    /// Append mode adds the new bytes after the existing partial content. Create mode truncates any
    /// existing file.
    /// </summary>
    private async Task<bool> WriteFileToDisk(
        ActivityTimer transferTimer,
        int fileIndex,
        FileInfo targetFile,
        bool enableResume,
        Stream inputStream,
        CancellationToken cancellationToken)
    {
        // Create the file stream. We always allow simultaneous readers.
        using (var outputStream = new FileStream(
            targetFile.FullName,
            enableResume
            ? FileMode.Append
            : FileMode.Create))
        {
            await StopNowIfRequested(cancellationToken);

            // Returns false if the sync window closed during the copy. The partial file is then
            // left for the next attempt to resume.
            return await CopyStream(inputStream, outputStream, transferTimer, fileIndex, cancellationToken);
        }
    }

    private async Task<bool> CopyStream(
        Stream inputStream,
        FileStream outputStream,
        ActivityTimer transferTimer,
        int fileIndex,
        CancellationToken cancellationToken)
    {
        // Reads are at most 4096 bytes, so the window check every 5000 reads happens after at most
        // 20,480,000 bytes.
        byte[] buffer = new byte[4096];

        int read;
        int blockCount = 0;
        // The window is fetched once per copy and reused for each check.
        WebDavConfig.TimeWindow syncWindow = GetSyncWindow();

        while ((read = await inputStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
        {
            await outputStream.WriteAsync(buffer, 0, read, cancellationToken);
            transferTimer.Touch();
            // Updated only after bytes are written, so a file that receives no data leaves the
            // saved index at the previous file.
            currentFileIndex = fileIndex;

            await StopNowIfRequested(cancellationToken);

            blockCount++;

            // every 5000 blocks check whether the transfer window is still open
            if (blockCount % 5000 == 0 && !syncWindow.IsActiveNow())
            {
                // Stops mid-file without deleting anything. DownloadToFolder then waits for the
                // window and resumes by appending.
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Throws when the job's timer has expired or the configured window is too short. Returns true
    /// when the window is open now. Otherwise it sleeps 300 seconds (cancellable) and returns false
    /// so the caller checks again.
    /// </summary>
    private async Task<bool> WaitForTransferWindow(ActivityTimer transferTimer, bool logWaiting, CancellationToken cancellationToken)
    {
        if (transferTimer.IsExpired())
        {
            throw new Exception(StringLookup.qp(-1482058664));
        }

        WebDavConfig.TimeWindow syncWindow = GetSyncWindow();
        if (syncWindow.IsTooShort())
        {
            throw new Exception(StringLookup.qp(-1482060865));
        }

        if (syncWindow.IsActiveNow())
        {
            return true;
        }

        if (logWaiting)
        {
            Log.Info(StringLookup.qp(-1482060824));
        }

        await StopNowIfRequested(TimeSpan.FromSeconds(300), cancellationToken);
        // The timer is touched after the wait, just as CopyStream does after each write.
        transferTimer.Touch();
        return false;
    }

    /// <summary>
    /// Used by both WaitForTransferWindow and CopyStream, so ignoreSyncWindow affects the
    /// pre-transfer check and the mid-transfer check alike.
    /// </summary>
    private WebDavConfig.TimeWindow GetSyncWindow()
    {
        if (!ignoreSyncWindow)
        {
            return webDavConfig.GetSyncWindow();
        }

        return WebDavConfig.TimeWindow.Empty;
    }

    /// <summary>
    /// Any failure, including a target path that names an existing file, is wrapped as a
    /// ConfigurationError.
    /// </summary>
    private void VerifyOrCreateTargetDirectory(string targetDirectory)
    {
        try
        {
            var targetFile = new FileInfo(targetDirectory);
            if (targetFile.Exists)
            {
                throw new Exception("Cannot write already existing file: " + targetDirectory + " while overwriting is turned off!");
            }

            var targetDirInfo = new DirectoryInfo(targetDirectory);

            // Remove existing targets if in preinstall mode
            if (targetDirInfo.Exists && this.removeExistingFiles && this.currentFileIndex < 0)
            {
                // Deletion happens only on a fresh start. When resuming (currentFileIndex >= 0),
                // the already downloaded files are kept.
                DeleteDirectory(targetDirInfo);
            }

            if (!targetDirInfo.Exists)
            {
                targetDirInfo.Create();
            }
        }
        catch (Exception ex)
        {
            throw new k_ClientJobException(this, "Failed to setup target directory->" + ex.Message, e_JobResult.ConfigurationError, ex);
        }
    }

    /// <summary>
    /// Depth-first deletion: children are removed before their parent directory. Attributes are
    /// reset to Normal before each Delete so read-only entries can be removed.
    /// </summary>
    private static void DeleteDirectory(FileSystemInfo directoryInfo)
    {
        if (directoryInfo is DirectoryInfo directory)
        {
            var files = directory.GetFileSystemInfos();
            foreach (var path in files)
            {
                DeleteDirectory(path);
            }
        }

        directoryInfo.Attributes = FileAttributes.Normal;
        directoryInfo.Delete();
    }

    private void PersistCurrentProgress(ActivityTimer transferTimer)
    {
        // Whole seconds only. For example, going from 12.4 s to 12.9 s causes no save, while
        // reaching 13.0 s triggers one.
        int elapsedSeconds = (int)transferTimer.GetIdleTime().TotalSeconds;
        if ((int)elapsedTimeOnStart.TotalSeconds != elapsedSeconds)
        {
            elapsedTimeOnStart = transferTimer.GetIdleTime();
            SaveState();
        }
    }

    /// <summary>
    /// Writes the progress into Arguments under the names that LoadAndVerifyArgumentValues reads,
    /// which is what makes resuming possible. The invariant culture keeps the number format
    /// independent of machine settings.
    /// </summary>
    private void SaveState()
    {
        // index of the file currently being transferred
        this.Arguments["total_bytes"] = currentFileIndex
            .ToString(CultureInfo.InvariantCulture);

        // amount of seconds spend for file transfer in a resumable job
        this.Arguments["previous_elapsed_seconds"] = ((int)elapsedTimeOnStart.TotalSeconds)
            .ToString(CultureInfo.InvariantCulture);

        this.SignalSaveState();
    }

    private void LoadAndVerifyArgumentValues()
    {
        // Only the value "true", in any case, enables expansion. Any other value leaves the paths
        // unexpanded.
        string expandDynamicPathArgument = base.GetArgumentByName("ExpandDynamicPath", "true", true).ToLower();
        bool expandDynamicPath = expandDynamicPathArgument == "true";

        // get target directory
        this.targetDirectory = this.GetArgumentAsPathByName(@"target_directory", null) ?? this.GetArgumentAsPathByName(@"target_dir", String.Empty);

        // no path is set
        if (string.IsNullOrEmpty(this.targetDirectory))
        {
            throw new k_ClientJobException(this, "No target directory specified", e_JobResult.InvalidArgument);
        }

        // Expansion happens before the checks below, so they validate the final path.
        this.targetDirectory = expandDynamicPath ? this.environmentDescription.ExpandPath(this.targetDirectory) : this.targetDirectory;

        if (PathHelper.IsRelativePath(this.targetDirectory))
        {
            throw new k_ClientJobException(this, "This job cannot write to a root directory", e_JobResult.InvalidPath);
        }

        if (PathHelper.ContainsInvalidFileNameChars(this.targetDirectory))
        {
            throw new k_ClientJobException(this, "Target directory specified contains only the drive letter without directory separator character", e_JobResult.InvalidArgument);
        }

        // The pattern is trimmed but the separator is not, so a separator made of whitespace is
        // kept as given.
        this.matchPattern = this.GetArgumentByName("FileOptions", String.Empty, false).Trim();
        this.patternSeparator = this.GetArgumentByName("MatchPattern", String.Empty, false);
        this.sourceUri = this.GetArgumentByName(@"source_uri", null, true);

        if (string.IsNullOrEmpty(this.sourceUri))
        {
            throw new k_ClientJobException(this, "SourceUri is missing", e_JobResult.InvalidArgument);
        }

        // Backslashes become '/', a leading '/' is removed and a trailing '/' is ensured before
        // NormalizePath runs.
        string sourcePath = EnsureSpecificPathFormat(expandDynamicPath ? this.environmentDescription.ExpandUserVariables(this.sourceUri) : this.sourceUri, false, true);
        this.sourceUri = WebDavConfig.NormalizePath(sourcePath);

        this.createSubdirectories = this.GetArgumentByName(@"target_dir_create_subdir_by_name", "false", false).EqualsCI("true");
        this.overwriteFiles = this.GetArgumentByName(@"overwrite", "false", false).EqualsCI("true");
        this.rootedPaths = this.GetArgumentByName(@"skip_username_check", "false", false).EqualsCI("true");
        this.removeExistingFiles = this.GetArgumentByName(@"pre-install", "false", false).EqualsCI("true");
        this.ignoreSyncWindow = this.GetArgumentByName(@"suppress_throw_on_group_ambiguous", "false", false).EqualsCI("true");
        // Read from the "skip_existing_file_check" argument. This value drives the continueOnError
        // behavior in DeleteFile and DownloadFile.
        this.continueOnError = this.GetArgumentByName(@"skip_existing_file_check", "false", true).EqualsCI("true");
        this.idleTimeout = this.GetArgumentByName(StringLookup.qp(-1482061586), "false", false).EqualsCI("true");

        string timeoutValueInSeconds = this.GetArgumentByName("timeout", "600", false);
        // A non-numeric value is rejected. The default of 600 gives a 10-minute timeout.
        if (!int.TryParse(timeoutValueInSeconds, out var timeoutInSeconds))
        {
            throw new k_ClientJobException(this, "Invalid timeout value specified, " + timeoutValueInSeconds + " is not a valid number.", e_JobResult.InvalidArgument);
        }
        this.timeout = TimeSpan.FromSeconds(timeoutInSeconds);

        // Progress values
        this.currentFileIndex = int.Parse(this.GetArgumentByName("total_bytes", "-1", false));
        // The defaults -1 and 0 mean a fresh start. Values written by SaveState make the job
        // resume at the stored file and elapsed time.
        this.elapsedTimeOnStart = TimeSpan.FromSeconds(int.Parse(this.GetArgumentByName("previous_elapsed_seconds", "0", false)));
    }

    /// <summary>
    /// Normalizes a path to forward slashes and trims or ensures separators at each end. For
    /// example, (" /a/b/ ", false, false) returns "a/b".
    /// </summary>
    private static string EnsureSpecificPathFormat(string path, bool startWithPathSeparator, bool endWithPathSeparator)
    {
        path = path.Trim().Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        if (startWithPathSeparator)
        {
            path = path.EnsureStarts(Path.AltDirectorySeparatorChar);
        }

        if (!startWithPathSeparator) // You don't trim what you ensure to begin with
        {
            path = path.TrimStart(Path.AltDirectorySeparatorChar);
        }

        if (endWithPathSeparator)
        {
            path = path.EnsureEnds(Path.AltDirectorySeparatorChar);
        }

        if (!endWithPathSeparator)
        {
            path = path.TrimEnd(Path.AltDirectorySeparatorChar);
        }

        return path;
    }

    /// <summary>
    /// Wraps RunMethodTask as the Func&lt;Task&gt; that RunMethod passes to Task.Factory.StartNew.
    /// </summary>
    private async Task ExecuteWorker()
    {
        await this.RunMethodTask();
    }

    /// <summary>
    /// Retrieves the source file paths to download.
    /// </summary>
    /// <param name="client">The client to use to query for the files.</param>
    /// <param name="matchPattern">The file match patterns to check for.</param>
    /// <param name="rootedPaths">True to match the patterns against paths from the source root in all subdirectories.</param>
    /// <param name="sourceUri">The source path to work from.</param>
    /// <param name="separator">The separator between the match patterns.</param>
    /// <param name="parameters">Propfind parameters to provide to WebDAV client when executing query.</param>
    private static async Task<string[]> GetSourceFiles(
        WebDavClient client,
        string matchPattern,
        bool rootedPaths,
        string sourceUri,
        string separator,
        PropfindParameters parameters,
        CancellationToken cancellationToken)
    {
        // Chooses the mode by the pattern. Wildcards lead to glob matching on a remote listing.
        // rootedPaths without wildcards leads to case-insensitive suffix matching. Otherwise the
        // names are returned as given without querying the server. A 401 is retried every 5
        // minutes until cancellation.
        Requires.NotNull(client, nameof(client));
        Requires.NotNullOrEmpty(sourceUri, nameof(sourceUri));
        Requires.NotNullOrEmpty(matchPattern, nameof(matchPattern));

        while (true)
        {
            try
            {
                Log.Info("Retrieving list of files to transfer.");

                // Any '*' or '?' in the combined pattern switches every part to glob matching.
                if (matchPattern.Contains('*') || matchPattern.Contains('?'))
                {
                    var globOptions = new GlobOptions();
                    // Case-insensitive, so "*.TXT" also matches "a.txt".
                    globOptions.Evaluation.CaseInsensitive = true;

                    bool hasDirectories = false;
                    var globs = new List<Glob>();
                    foreach (string part in matchPattern.Split(new[] { separator }, StringSplitOptions.None))
                    {
                        string pattern = part.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                        hasDirectories = hasDirectories || !string.IsNullOrEmpty(Path.GetDirectoryName(pattern));
                        globs.Add(Glob.Parse(rootedPaths ? StringLookup.qp(-1482058708) + pattern : pattern, globOptions));
                    }

                    // Trailing separators are removed because GetRemoteFilesRecursively appends
                    // its own "/". A source made only of separators becomes empty and is rejected.
                    sourceUri = sourceUri.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    if (string.IsNullOrEmpty(sourceUri))
                    {
                        throw new Exception(StringLookup.qp(-1482058693));
                    }

                    var files = await GetRemoteFilesRecursively(client, sourceUri, null, rootedPaths | hasDirectories, parameters);

                    // Listing entries look like "/sub/a.txt". Unrooted, "sub/a.txt" is matched.
                    // Rooted, "/sub/a.txt" is matched. Either way, the leading '/' is removed from
                    // the result.
                    return files
                        .Select(file => (rootedPaths ? "/" : string.Empty) + file.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
                        .Where(file => globs.Any(glob => glob.IsMatch(file)))
                        .Select(file => file.TrimStart('/'))
                        .ToArray();
                }

                if (rootedPaths)
                {
                    // Each part adds every listed file that ends with it, so a file that matches
                    // several parts appears more than once.
                    var files = await GetRemoteFilesRecursively(client, sourceUri, null, rootedPaths, parameters);

                    var result = new List<string>();
                    foreach (string part in matchPattern.Split(new[] { separator }, StringSplitOptions.None))
                    {
                        string suffix = EnsureSpecificPathFormat(part, false, false);
                        if (!string.IsNullOrEmpty(suffix))
                        {
                            result.AddRange(files
                                .Select(file => "/" + file.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
                                .Where(file => file.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                                .Select(file => file.TrimStart('/')));
                        }
                    }

                    return result.ToArray();
                }

                // No server query is made here. A name that does not exist on the share only fails
                // later, as a 404 during download.
                var fileNames = new List<string>();
                foreach (string part in matchPattern.Split(new[] { separator }, StringSplitOptions.None))
                {
                    string fileName = EnsureSpecificPathFormat(part, false, false);
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        fileNames.Add(fileName);
                    }
                }

                return fileNames.ToArray();
            }
            catch (WebDavStatusException ex)
            {
                // Only 401 is retried. Every other status code ends the listing and the job.
                Log.Info(ex, StringLookup.qp(-1482058728), sourceUri, StringLookup.qp(-1482058054), ex.Message);
                if (ex.GetStatusCode() != 401)
                {
                    throw;
                }

                await StopNowIfRequested(TimeToWaitForRetryOnException, cancellationToken);
            }
        }
    }


    /// <summary>
    /// Looks up remote files as a recursive structure.
    /// </summary>
    /// <param name="client">WebDAV client to use to perform query.</param>
    /// <param name="host">Base path of the query.</param>
    /// <param name="path">Target path in which to search.</param>
    /// <param name="includeSubDirectories">True to search recursively or false to stop at top level.</param>
    /// <param name="parameters">Propfind parameters to provide to WebDAV client when executing query.</param>
    /// <returns>A collection of file paths</returns>
    /// <exception cref="WebDavStatusException">If the WebDAV query did not return a successful response.</exception>
    private static async Task<IEnumerable<string>> GetRemoteFilesRecursively(
        WebDavClient client,
        string host,
        string? path,
        bool includeSubDirectories,

        PropfindParameters parameters)
    {
        // path is null for the top-level call, so the first request goes to host alone.
        var requestPath = host + (!string.IsNullOrEmpty(path) ? "/" + path : string.Empty);

        // Returned entries have the form path + "/" + name. A top-level file "a.txt" becomes
        // "/a.txt", and "b.txt" inside collection "sub" becomes "/sub/b.txt".
        var response = await client.Propfind(requestPath, parameters);
        if (response.IsSuccessful)
        {
            var entries = new List<string>(response.Resources.Count);

            // The first resource is skipped because it is treated as the queried collection
            // itself.
            foreach (var resource in response.Resources.Skip(1))
            {
                if (!resource.IsCollection)
                {
                    entries.Add(path + @"/" + resource.DisplayName);
                }
                else if (includeSubDirectories)
                {
                    string newPath = path + @"/" + resource.DisplayName;

                    var additionalEntries = await GetRemoteFilesRecursively(
                        client,
                        host,
                        newPath,
                        includeSubDirectories,
                        parameters);

                    entries.AddRange(additionalEntries);
                }
            }

            return entries;
        }

        // Both branches carry the response code. GetSourceFiles retries only when that code is
        // 401.
        if (response.StatusCode == 404)
        {
            throw new WebDavStatusException(response.StatusCode, "Could not retrieve path: " + requestPath + ": " + response.Description);
        }

        throw new WebDavStatusException(response.StatusCode, "Error searching path: " + requestPath + ": " + response.Description);
    }

    /// <summary>
    /// Returns true when the target path is free to write. Returns false when the file must be kept
    /// and ignoreErrors allows skipping. Otherwise it throws.
    /// </summary>
    private static bool DeleteFile(FileInfo fileInfo, bool overwrite, bool ignoreErrors)
    {
        if (!fileInfo.Exists)
        {
            return true;
        }

        if (!overwrite)
        {
            if (ignoreErrors)
            {
                Log.Info("not overwriting file: {0}", fileInfo.FullName);
                return false;
            }

            throw new IOException("Cannot write already existing file: " + fileInfo.FullName + " while overwriting is turned off!");
        }

        try
        {
            // Clears the read-only bit first, because FileInfo.Delete fails on read-only files on
            // Windows.
            if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                fileInfo.Attributes = fileInfo.Attributes & (~FileAttributes.ReadOnly);
            }

            fileInfo.Delete();
        }
        catch (Exception ex)
        {
            if (ignoreErrors)
            {
                Log.Info(ex, "Material File could not be deleted continueing nonetheless: {0}", fileInfo.FullName);
                return false;
            }

            throw;
        }

        // Refreshes the cached state so later checks of Exists report the deletion.
        fileInfo.Refresh();
        return true;
    }

    /// <summary>
    /// Acts as a cancellation checkpoint. It throws at once if cancellation was requested,
    /// otherwise it waits, and the wait ends with TaskCanceledException (an
    /// OperationCanceledException) if cancellation happens during it.
    /// </summary>
    private static Task StopNowIfRequested(TimeSpan delay, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.Delay(delay, cancellationToken);
    }

    private static Task StopNowIfRequested(CancellationToken cancellationToken)
    {
        // A zero delay turns this into a pure cancellation check.
        return StopNowIfRequested(TimeSpan.Zero, cancellationToken);
    }

    /// <summary>
    /// Carries the HTTP status code, so callers branch on 400, 401 or 404 instead of parsing the
    /// message.
    /// </summary>
    private sealed class WebDavStatusException : Exception
    {
        private int statusCode;

        public WebDavStatusException(int statusCode, string message)
            : base(message)
        {
            SetStatusCode(statusCode);
        }

        public int GetStatusCode()
        {
            return statusCode;
        }

        public void SetStatusCode(int statusCode)
        {
            this.statusCode = statusCode;
        }
    }
}
