/*
 * Uploads a list of local files to a WebDAV destination as a resumable job that is run, paused,
 * aborted and disposed through the base class callbacks. RunMethod must call readArguments first,
 * because it fills every setting field. It then starts run on a background task, and run drives
 * runCore. runCore walks the file list from the first item not yet uploaded and waits for the
 * upload window before each attempt. Each file goes through optional cleanup, folder creation, an
 * existence check and PUT. Progress, meaning the last finished item index and the accumulated idle
 * time, goes back into Arguments through saveState, and readArguments reads the same keys on the
 * next start, so a restarted job continues where it stopped.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using DotNet.Globbing;
using Microsoft;
using Dralevio.Common;
using Dralevio.Framework;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;
using WebDav;

// ReSharper disable CoVariantArrayConversion
// ReSharper disable CognitiveComplexity
// ReSharper disable OutParameterValueIsAlwaysDiscarded.Local

internal sealed class WebDavUploadJob : k_PersistentClientJobBase, IDisposable
{
    #region Static


    private static readonly ILogger g_s_log;
    // ReSharper disable once UnassignedField.Global
    public const string JobName = "be-distribute";

    /// <summary>
    /// Wait before retrying an item after a 401 response, or after a name resolution failure once a
    /// folder has been reached in this run.
    /// </summary>
    private static readonly TimeSpan c_s_tm_RetryDelay = TimeSpan.FromMinutes(5);

    #endregion

    #region Private Delcaration


    private IEnvironmentDescription g_env_Environment_;
    /// <summary>
    /// Stays false until RunMethod runs and is exposed through IsStartedAfterLoad.
    /// </summary>
    private bool g_b_StartedAfterLoad_;

    private string g_str_LocalFolder_;
    /// <summary>
    /// Relative paths of the files to upload, in upload order; runCore skips into this sequence by
    /// position, so the order must match between runs for resuming to pick the right item.
    /// </summary>
    private IEnumerable<string> g_ie_DistributeItems_;
    private bool g_b_Silent_;
    private bool g_b_ReplaceExisting_;
    private bool g_b_IgnoreUploadWindow_;
    private string g_str_DestinationUrl_;
    private TimeSpan g_tm_Timeout_;
    private bool g_b_IdleTimeout_;
    /// <summary>
    /// When set, an already existing remote file, or most upload failures except cancellation and
    /// 401, are logged and the item counts as done.
    /// </summary>
    private bool g_b_ErrorAsSuccess_;
    /// <summary>
    /// When set, each item's relative subfolder path is kept under the destination; otherwise only
    /// the file name is appended.
    /// </summary>
    private bool g_b_UsePatterns_;

    private readonly WebDavConfig g_wdc_Configuration_;

    /// <summary>
    /// Position of the last successfully uploaded item; a negative value means no item has finished
    /// yet. It is persisted by saveState and restored by readArguments.
    /// </summary>
    private int g_n_ItemIndex_;
    /// <summary>
    /// Set only by AbortMethod so run can tell an abort apart from a stop caused by Dispose.
    /// </summary>
    private bool g_b_IsAborted_;

    /// <summary>
    /// Shared by AbortMethod, Dispose and runCore; set to null once Dispose has finished with it.
    /// </summary>
    private CancellationTokenSource g_cts_StopHandle = new CancellationTokenSource();
    /// <summary>
    /// Starts as a completed task so Dispose can wait on it even when RunMethod never ran.
    /// </summary>
    private Task g_tks_RunTask = Task.CompletedTask;
    /// <summary>
    /// Idle time carried across runs; it seeds the ActivityTimer in runCore and is written back in
    /// seconds by saveState.
    /// </summary>
    private TimeSpan g_tm_EllaspedTime_ = TimeSpan.Zero;

    #endregion

    #region Constructor/Dispose


    public WebDavUploadJob(IEnvironmentDescription a_env_Environment, WebDavConfig a_wdc_Configuration)
        : base(JobName)
    {
        Requires.NotNull(a_env_Environment, nameof(a_env_Environment));
        Requires.NotNull(a_wdc_Configuration, nameof(a_wdc_Configuration));

        g_env_Environment_ = a_env_Environment;
        g_wdc_Configuration_ = a_wdc_Configuration;

        g_b_StartedAfterLoad_ = false;
    }

    static WebDavUploadJob()
    {
        g_s_log = LoggerFactory.Default.Create(nameof(WebDavUploadJob));

    }

    /// <summary>
    /// Cancels the running upload, blocks until the run task ends, then persists the final
    /// progress. Clearing the token source makes a second call return at the null check.
    /// </summary>
    public void Dispose()
    {
        if (g_cts_StopHandle == null)
        {
            return;
        }

        g_cts_StopHandle.Cancel();
        g_tks_RunTask.Wait();
        g_cts_StopHandle.Dispose();
        g_cts_StopHandle = null;

        saveState();

        GC.SuppressFinalize(this);
    }

    #endregion

    #region Callbacks


    /// <summary>
    /// Returns true after at most about ten seconds even when the upload is still going; the
    /// outcome is reported later through State, Result and ErrorMessage set in run. An invalid
    /// argument makes readArguments throw before any task starts.
    /// </summary>
    protected override async Task<bool> RunMethod(ISuspendNextJob a_i_SuspendNextJob)
    {
        g_b_StartedAfterLoad_ = true;

        readArguments();

        State = e_JobExecutionState.StartPending;

        // StartNew with an async lambda yields a Task of Task; awaiting it unwraps the inner task,
        // so g_tks_RunTask tracks the whole upload and not just its start.
        g_tks_RunTask =
            await Task.Factory.StartNew(() => runJob());

        await Task.WhenAny(g_tks_RunTask, Task.Delay(TimeSpan.FromSeconds(10)));

        return true;
    }

    /// <summary>
    /// Only changes State; it neither cancels the token nor touches the running task.
    /// </summary>
    protected override Task<bool> PauseMethod()
    {
        State = e_JobExecutionState.Paused;

        return Task.FromResult(true);
    }

    /// <summary>
    /// Cancels only when a run task and an uncancelled token source exist. The flag is set before
    /// Cancel so run classifies the resulting OperationCanceledException as an abort.
    /// </summary>
    protected override Task<bool> AbortMethod()
    {
        if (g_tks_RunTask != null)
        {
            if (g_cts_StopHandle != null && (g_cts_StopHandle.IsCancellationRequested == false))
            {
                g_b_IsAborted_ = true;
                g_cts_StopHandle.Cancel();
            }
        }

        return Task.FromResult(true);
    }

    public override bool IsStartedAfterLoad => g_b_StartedAfterLoad_;

    private async Task runJob()
    {
        await run();
    }

    /// <summary>
    /// Maps the outcome of runCore to job state: a normal finish gives Completed, an abort gives
    /// Aborted, and a cancellation caused by Dispose only logs. A cancellation not coming from the
    /// job's own token, or any other exception, ends as Completed with a TimeoutOccured result.
    /// Progress is saved in every case.
    /// </summary>
    private async Task run()
    {
        try
        {
            g_s_log.Info("Starting Job.");

            await runCore(g_cts_StopHandle.Token);

            State = e_JobExecutionState.Completed;

            g_s_log.Info("Stopping Job.");
        }
        catch (OperationCanceledException)
        {
            // Checked before the token state, because an abort also cancels the token.
            if (g_b_IsAborted_)
            {
                g_s_log.Info("Job was aborted.");

                State = e_JobExecutionState.Aborted;
                ErrorMessage = "Job aborted by Longinus during execution.";
            }
            else if (g_cts_StopHandle.IsCancellationRequested)
            {
                g_s_log.Info("Job was normally stopped.");
            }
            else
            {
                // Reached when the OperationCanceledException did not come from g_cts_StopHandle,
                // for example from a timeout inside the HTTP stack.
                g_s_log.Info("Job was stopped by a communication error.");

                Result = e_JobResult.TimeoutOccured;
                ErrorMessage = "Communication failed! (TODO: Print error)";
                ErrorCode = 0;
                State = e_JobExecutionState.Completed;
            }
        }
        catch (Exception ex)
        {
            g_s_log.Info(ex, "Job was stopped by exception: {Exception}", ex.Message);

            Result = e_JobResult.TimeoutOccured;
            ErrorMessage = "Error occured: " + ex.Message;
            ErrorCode = k_ClientJobBase.GetErrorCode(ex);
            State = e_JobExecutionState.Completed;
        }

        saveState();
    }

    /// <summary>
    /// Uploads the remaining items one by one. Each item runs in its own retry loop that ends only
    /// after a successful upload, a non-retryable exception, or cancellation.
    /// </summary>
    private async Task runCore(CancellationToken a_ct_Cancel)
    {
        // Becomes true after the first successful ensureFolder; until then a name resolution
        // failure is not retried and fails the job.
        bool ls_b_FolderReady = false;

        // The ActivityTimer is built from the saved idle time, so its expiry check in
        // checkUploadWindow covers time spent in earlier runs.
        ActivityTimer ls_at_Timer = new ActivityTimer(g_tm_Timeout_, g_b_IdleTimeout_, g_tm_EllaspedTime_);

        string ls_str_BaseUrl = g_wdc_Configuration_.GetBaseUrl();

        PutFileParameters ls_pfp_Put = new PutFileParameters { CancellationToken = a_ct_Cancel };
        PropfindParameters ls_pp_Propfind = new PropfindParameters { CancellationToken = a_ct_Cancel };

        // After a restart, the item following the last finished one may have been only partly
        // uploaded, so its remote copy is removed once before the first attempt.
        bool ls_b_RemovePartialUpload = g_n_ItemIndex_ >= 0;
        // In silent mode only a fresh run, with no item finished, empties the destination tree; a
        // resumed run keeps what was already uploaded.
        bool ls_b_CleanDestination = g_b_Silent_ && g_n_ItemIndex_ < 0;

        using (WebDavClient ls_wc_Client = g_wdc_Configuration_.CreateClient())
        {
            // guess progress start value from previous run
            var li_StartProgressValue = Math.Max(0, g_n_ItemIndex_ + 1);

            // Resumes after the saved index; for example, index 2 skips three items and starts
            // with the fourth. Index -1 or lower starts at the first item.
            using (var li_DistributeItems = g_ie_DistributeItems_.Skip(li_StartProgressValue).GetEnumerator())
            {
                while (li_DistributeItems.MoveNext())
                {
                    var ls_str_FileName = li_DistributeItems.Current;
                    var ls_fi_DistributeItem = new FileInfo(Path.Combine(g_str_LocalFolder_, ls_str_FileName));

                    // Thrown outside the retry try, so a vanished file ends the job through run's
                    // general exception handler.
                    if (!ls_fi_DistributeItem.Exists)
                    {
                        throw new FileNotFoundException("Skip file, because it is now missing: "
                            + ls_fi_DistributeItem.FullName + StringLookup.qp(-1482047919));
                    }

                    // A zero-length delay acts as a cancellation checkpoint between items.
                    await delay(a_ct_Cancel);

                    // With destination "out/" and item "a/b.txt", pattern mode targets
                    // "out/a/b.txt" with home "out/a", while plain mode targets "out/b.txt" with
                    // home "out/".
                    var ls_str_LongUrlPath = g_str_DestinationUrl_ + (g_b_UsePatterns_ ? ls_str_FileName : Path.GetFileName(ls_str_FileName));
                    var ls_str_Destination = ls_str_BaseUrl + WebDavConfig.NormalizePath(ls_str_LongUrlPath);

                    var ls_str_Home = g_str_DestinationUrl_ + (g_b_UsePatterns_ ? Path.GetDirectoryName(ls_str_FileName) : String.Empty);
                    var ls_str_UrlHome = WebDavConfig.NormalizePath(ls_str_Home);

                    // The waiting message is logged only on the first closed-window check for this
                    // item.
                    var ls_b_LogWaiting = true;

                    while (true)
                    {
                        reportProgress(ls_at_Timer);

                        // A closed window has already waited five minutes inside
                        // checkUploadWindow; the loop then reports progress and checks again.
                        if (!await checkUploadWindow(ls_at_Timer, ls_b_LogWaiting, a_ct_Cancel))
                        {
                            ls_b_LogWaiting = false;
                            continue;
                        }

                        try
                        {
                            try
                            {
                                // The flag is cleared right after the tree deletion, so retries of
                                // the same item never delete the destination again.
                                if (ls_b_CleanDestination)
                                {
                                    g_s_log.Info("Distribute Import {File} in silent mode...", g_str_DestinationUrl_);

                                    await deleteTree(ls_wc_Client, WebDavConfig.NormalizePath(g_str_DestinationUrl_), ls_pp_Propfind, a_ct_Cancel);

                                    ls_b_CleanDestination = false;
                                }

                                if (ls_b_RemovePartialUpload)
                                {
                                    await deleteRemoteItem(ls_wc_Client, ls_str_Destination, ls_pp_Propfind, a_ct_Cancel, false);

                                    ls_b_RemovePartialUpload = false;
                                }

                                await ensureFolder(ls_wc_Client, ls_str_UrlHome, ls_pp_Propfind, a_ct_Cancel);

                                // Records that the server was reachable at least once, which makes
                                // later name resolution failures retryable.
                                ls_b_FolderReady = true;

                                // Deleting first lets uploadFile's existence check pass, so the
                                // new file replaces the old one; collections may be deleted here.
                                if (g_b_ReplaceExisting_)
                                {
                                    await deleteRemoteItem(ls_wc_Client, ls_str_Destination, ls_pp_Propfind, a_ct_Cancel, true);
                                }

                                await uploadFile(ls_wc_Client, ls_fi_DistributeItem, ls_str_Destination, ls_pp_Propfind, ls_pfp_Put);

                                ls_at_Timer.Touch();

                                // Stores the current position, then advances it: starting at 3, a
                                // successful upload sets the index to 3 and the next item is
                                // position 4.
                                g_n_ItemIndex_ = li_StartProgressValue++;

                                break;
                            }
                            catch (OperationCanceledException ex)
                            {
                                g_s_log.Info(ex, "Stopping upload for {File}: {Error}", ls_fi_DistributeItem.FullName, ex.Message);
                                throw;
                            }
                            catch (WebDavException wdav_ex)
                            {
                                g_s_log.Info(wdav_ex, "Upload file {File} to {Url} has failed with: {Error}", ls_fi_DistributeItem.FullName, ls_str_Destination, wdav_ex.Message);

                                // Only 401 is retried after the delay; any other WebDAV status
                                // ends the job.
                                if (wdav_ex.GetStatusCode() == 401)
                                {
                                    await delay(c_s_tm_RetryDelay, a_ct_Cancel);
                                }
                                else
                                {
                                    throw;
                                }
                            }
                            catch (Exception ex)
                            {
                                // The inner exception is examined because a WebException typically
                                // arrives wrapped by the HTTP layer; when there is no inner
                                // exception the exception itself is used.
                                var ls_ex_Inner = ex.InnerException ?? ex;

                                g_s_log.Info(ex, "Upload file {File} to {Url} has failed with: {Error}", ls_fi_DistributeItem.FullName, ls_str_Destination, ls_ex_Inner.Message);

                                var ls_we_Inner = ls_ex_Inner as WebException;

                                if (ls_we_Inner != null && ls_b_FolderReady && ls_we_Inner.Status == WebExceptionStatus.NameResolutionFailure)
                                {
                                    await delay(c_s_tm_RetryDelay, a_ct_Cancel);
                                }
                                else
                                {
                                    throw ls_ex_Inner;
                                }
                            }
                        }
                        finally
                        {
                            // Runs after every attempt, successful or not, so the saved index and
                            // idle time stay current even when the job then fails.
                            g_tm_EllaspedTime_ = ls_at_Timer.GetIdleTime();
                            saveState();
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region WebDav


    /// <summary>
    /// Checks the target with PROPFIND first. A successful response means the file already exists:
    /// that fails unless errors count as success, in which case the item is skipped. Any
    /// unsuccessful PROPFIND, not only 404, goes on to the PUT.
    /// </summary>
    private async Task uploadFile(WebDavClient a_wc_Client, FileInfo a_fi_File, string a_str_RemotePath,
        PropfindParameters a_pp_Propfind, PutFileParameters a_pfp_Put)
    {
        g_s_log.Info(StringLookup.qp(-1482060636), a_fi_File.FullName);

        PropfindResponse ls_pr_Existing = await a_wc_Client.Propfind(a_str_RemotePath, a_pp_Propfind);

        if (ls_pr_Existing.IsSuccessful)
        {
            if (!g_b_ErrorAsSuccess_)
            {
                throw new Exception(StringLookup.qp(-1482060666) + a_str_RemotePath + StringLookup.qp(-1482047919));
            }

            g_s_log.Info(StringLookup.qp(-1482060574), a_fi_File.FullName);
            return;
        }

        FileStream ls_fs_Source = null;

        try
        {
            // FileShare.ReadWrite lets the upload open a file that another process still holds
            // open for writing.
            ls_fs_Source = a_fi_File.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            WebDavResponse ls_wr_Response = await a_wc_Client.PutFile(a_str_RemotePath, ls_fs_Source, a_pfp_Put);

            if (ls_wr_Response.IsSuccessful)
            {
                g_s_log.Info(StringLookup.qp(-1482060753), a_fi_File);
            }
            else
            {
                g_s_log.Info(StringLookup.qp(-1482060792), a_fi_File, ls_wr_Response.StatusCode, ls_wr_Response.Description);

                // The status code is kept so that a 401 can be rethrown below and retried by
                // runCore.
                throw new WebDavException(ls_wr_Response.StatusCode,
                    StringLookup.qp(-1482060724) + a_str_RemotePath + StringLookup.qp(-1482055245) + ls_wr_Response.Description);
            }
        }
        catch (Exception ex)
        {
            var ls_we_Error = ex as WebDavException;

            // Cancellation and 401 always propagate, so stopping and the outer retry still work
            // when errors count as success; every other failure is logged and swallowed in that
            // mode.
            if (!g_b_ErrorAsSuccess_ || ex is OperationCanceledException || (ls_we_Error != null && ls_we_Error.GetStatusCode() == 401))
            {
                throw;
            }

            g_s_log.Info(StringLookup.qp(-1482060713), a_fi_File.FullName, ex.Message);
        }
        finally
        {
            // The stream is still null when Open itself threw.
            DisposableExtensions.SafeDispose(ls_fs_Source, null);
        }
    }

    /// <summary>
    /// Deletes a single remote item if present. A missing item (404) is a no-op, and a collection
    /// is rejected unless a_b_AllowCollection is set. The partial upload cleanup passes false, and
    /// the replace step passes true.
    /// </summary>
    private static async Task deleteRemoteItem(WebDavClient a_wc_Client, string a_str_Path, PropfindParameters a_pp_Propfind,
        CancellationToken a_ct_Cancel, bool a_b_AllowCollection)
    {
        PropfindResponse ls_pr_Response = await a_wc_Client.Propfind(a_str_Path, a_pp_Propfind);

        if (ls_pr_Response.IsSuccessful)
        {
            WebDavResource ls_res_Item = ls_pr_Response.Resources.First();

            if (ls_res_Item.IsCollection && !a_b_AllowCollection)
            {
                throw new Exception(StringLookup.qp(-1482059803) + ls_res_Item.DisplayName);
            }
        }
        else
        {
            if (ls_pr_Response.StatusCode == 404)
            {
                return;
            }

            throw new WebDavException(ls_pr_Response.StatusCode,
                StringLookup.qp(-1482058260) + a_str_Path + StringLookup.qp(-1482055245) + ls_pr_Response.Description);
        }

        await deleteResource(a_wc_Client, a_str_Path, a_ct_Cancel);
    }

    /// <summary>
    /// Sends DELETE and treats 404 as success, so deleting something already gone does not fail.
    /// </summary>
    private static async Task deleteResource(WebDavClient a_wc_Client, string a_str_Path, CancellationToken a_ct_Cancel)
    {
        DeleteParameters ls_dp_Delete = new DeleteParameters { CancellationToken = a_ct_Cancel };

        WebDavResponse ls_wr_Response = await a_wc_Client.Delete(a_str_Path, ls_dp_Delete);

        if (!ls_wr_Response.IsSuccessful && ls_wr_Response.StatusCode != 404)
        {
            throw new WebDavException(ls_wr_Response.StatusCode,
                StringLookup.qp(-1482059990) + a_str_Path + StringLookup.qp(-1482055245) + ls_wr_Response.Description);
        }
    }

    /// <summary>
    /// Recursively empties and then removes a remote folder. An empty path, or one made only of
    /// separators, is refused before anything is sent. A 404 on the folder means there is nothing
    /// to delete.
    /// </summary>
    private async Task deleteTree(WebDavClient a_wc_Client, string a_str_Path, PropfindParameters a_pp_Propfind, CancellationToken a_ct_Cancel)
    {
        if (string.IsNullOrEmpty(a_str_Path.TrimEnd(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar)))
        {
            throw new Exception(StringLookup.qp(-1482061711));
        }

        a_str_Path = a_str_Path.EnsureEnds(Path.AltDirectorySeparatorChar);

        // For "out/" the folder name is "out". The listing can include the folder itself, and that
        // entry is recognised by this name and skipped.
        string ls_str_FolderName = Path.GetFileName(a_str_Path.TrimEnd(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar));

        PropfindResponse ls_pr_Response = await a_wc_Client.Propfind(a_str_Path, a_pp_Propfind);

        if (ls_pr_Response.IsSuccessful)
        {
            foreach (WebDavResource ls_res_Item in ls_pr_Response.Resources)
            {
                if (string.Equals(ls_res_Item.DisplayName, ls_str_FolderName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Subfolders are emptied recursively first. That recursion already deletes the
                // subfolder, so the DELETE below then gets 404, which deleteResource tolerates.
                if (ls_res_Item.IsCollection)
                {
                    await deleteTree(a_wc_Client, a_str_Path + WebDavConfig.NormalizePath(ls_res_Item.DisplayName), a_pp_Propfind, a_ct_Cancel);
                }

                await deleteResource(a_wc_Client, a_str_Path + WebDavConfig.NormalizePath(ls_res_Item.DisplayName), a_ct_Cancel);
            }

            // The folder itself is deleted last, after all its children.
            await deleteResource(a_wc_Client, a_str_Path, a_ct_Cancel);
        }
        else if (ls_pr_Response.StatusCode != 404)
        {
            throw new WebDavException(ls_pr_Response.StatusCode,
                StringLookup.qp(-1482059846) + a_str_Path + StringLookup.qp(-1482055245) + ls_pr_Response.Description);
        }
    }

    /// <summary>
    /// Creates a remote folder and any missing parents. For "out/a/b" where only "out" exists, it
    /// recurses up to "out", finds it, then issues MKCOL for "out/a" and then "out/a/b". An
    /// existing non-collection at the path is an error.
    /// </summary>
    private async Task ensureFolder(WebDavClient a_wc_Client, string a_str_Path, PropfindParameters a_pp_Propfind, CancellationToken a_ct_Cancel)
    {
        a_str_Path = a_str_Path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        // An empty path is the destination root, which is not created; this also ends the
        // recursion once Path.GetDirectoryName runs out of segments.
        if (string.IsNullOrEmpty(a_str_Path))
        {
            return;
        }

        PropfindResponse ls_pr_Response = await a_wc_Client.Propfind(a_str_Path, a_pp_Propfind);

        if (ls_pr_Response.IsSuccessful)
        {
            WebDavResource ls_res_Item = ls_pr_Response.Resources.First();

            if (ls_res_Item.IsCollection)
            {
                return;
            }

            throw new Exception(StringLookup.qp(-1482060226) + ls_res_Item.DisplayName);
        }

        if (ls_pr_Response.StatusCode != 404)
        {
            throw new WebDavException(ls_pr_Response.StatusCode,
                StringLookup.qp(-1482058260) + a_str_Path + StringLookup.qp(-1482055245) + ls_pr_Response.Description);
        }

        // Parents must exist before MKCOL on the child can succeed, so the recursion runs first.
        await ensureFolder(a_wc_Client, Path.GetDirectoryName(a_str_Path), a_pp_Propfind, a_ct_Cancel);

        WebDavResponse ls_wr_Created = await a_wc_Client.Mkcol(a_str_Path, new MkColParameters { CancellationToken = a_ct_Cancel });

        if (!ls_wr_Created.IsSuccessful)
        {
            throw new WebDavException(ls_wr_Created.StatusCode,
                StringLookup.qp(-1482060211) + a_str_Path + StringLookup.qp(-1482055245) + ls_wr_Created.Description);
        }
    }

    #endregion

    #region Helpers


    /// <summary>
    /// Throws immediately if cancellation is already requested, which makes even a zero delay react
    /// to cancellation; otherwise Task.Delay throws when the token is cancelled during the wait.
    /// </summary>
    private static Task delay(TimeSpan a_tm_Delay, CancellationToken a_ct_Cancel)
    {
        if (a_ct_Cancel.IsCancellationRequested)
        {
            throw new OperationCanceledException();
        }

        return Task.Delay(a_tm_Delay, a_ct_Cancel);
    }

    private static Task delay(CancellationToken a_ct_Cancel)
    {
        return delay(TimeSpan.Zero, a_ct_Cancel);
    }

    /// <summary>
    /// Returns true when uploading may proceed now. An expired timer or a window rejected by
    /// IsTooShort throws and ends the job. A closed window waits 300 seconds, touches the timer and
    /// returns false so the caller checks again.
    /// </summary>
    private async Task<bool> checkUploadWindow(ActivityTimer a_at_Timer, bool a_b_LogWaiting, CancellationToken a_ct_Cancel)
    {
        if (a_at_Timer.IsExpired())
        {
            throw new Exception(StringLookup.qp(-1482058664));
        }

        WebDavConfig.TimeWindow ls_tw_Window = getSyncWindow();

        if (ls_tw_Window.IsTooShort())
        {
            throw new Exception(StringLookup.qp(-1482060865));
        }

        if (ls_tw_Window.IsActiveNow())
        {
            return true;
        }

        if (a_b_LogWaiting)
        {
            g_s_log.Info(StringLookup.qp(-1482060824));
        }

        await delay(TimeSpan.FromSeconds(300), a_ct_Cancel);

        a_at_Timer.Touch();

        return false;
    }

    /// <summary>
    /// With the window ignored, TimeWindow.Empty goes through the same IsTooShort and IsActiveNow
    /// checks as a configured window.
    /// </summary>
    private WebDavConfig.TimeWindow getSyncWindow()
    {
        if (!g_b_IgnoreUploadWindow_)
        {
            return g_wdc_Configuration_.GetSyncWindow();
        }

        return WebDavConfig.TimeWindow.Empty;
    }

    /// <summary>
    /// Saves only when the whole-second value changes. A stored 12.4 s and a current 12.9 s both
    /// truncate to 12, so nothing is saved; 13.1 s triggers a save.
    /// </summary>
    private void reportProgress(ActivityTimer a_at_Timer)
    {
        int ls_n_Seconds = (int)a_at_Timer.GetIdleTime().TotalSeconds;

        if ((int)g_tm_EllaspedTime_.TotalSeconds != ls_n_Seconds)
        {
            g_tm_EllaspedTime_ = a_at_Timer.GetIdleTime();
            saveState();
        }
    }

    /// <summary>
    /// Writes the item index and the idle time in whole seconds, using invariant culture, under the
    /// same keys readArguments parses on start.
    /// </summary>
    private void saveState()
    {
        Arguments[StringLookup.qp(-1482061113)] = g_n_ItemIndex_.ToString(CultureInfo.InvariantCulture);
        Arguments[StringLookup.qp(-1482061280)] = ((int)g_tm_EllaspedTime_.TotalSeconds).ToString(CultureInfo.InvariantCulture);

        SignalSaveState();
    }

    /// <summary>
    /// Validates and loads all settings into fields before the run. The local folder must be given,
    /// absolute after optional variable expansion, and exist. The file list must not be empty.
    /// Silent mode needs a non-blank destination. The timeout must be an integer number of seconds.
    /// Each failure throws a k_ClientJobException with a matching result code.
    /// </summary>
    private void readArguments()
    {
        bool ls_b_ExpandVariables = GetArgumentByName(StringLookup.qp(-1482058794), StringLookup.qp(-1482058969), true).ToLower() == StringLookup.qp(-1482058969);

        g_str_LocalFolder_ = GetArgumentAsPathByName(StringLookup.qp(-1482062874), null);

        if (string.IsNullOrEmpty(g_str_LocalFolder_))
        {
            throw new k_ClientJobException(this, StringLookup.qp(-1482062903), e_JobResult.InvalidArgument);
        }

        g_str_LocalFolder_ = ls_b_ExpandVariables ? g_env_Environment_.ExpandPath(g_str_LocalFolder_) : g_str_LocalFolder_;

        if (PathHelper.IsRelativePath(g_str_LocalFolder_))
        {
            throw new k_ClientJobException(this, StringLookup.qp(-1482063044), e_JobResult.PathNotAbsolute);
        }

        if (!Directory.Exists(g_str_LocalFolder_))
        {
            throw new k_ClientJobException(this, StringLookup.qp(-1482063004) + g_str_LocalFolder_, e_JobResult.NotFound);
        }

        string ls_str_Patterns = GetArgumentByName(StringLookup.qp(-1482063190), StringLookup.qp(-1482049057), true);
        bool ls_b_Recursive = GetArgumentByName(StringLookup.qp(-1482063174), StringLookup.qp(-1482059254), true).ToLower().Equals(StringLookup.qp(-1482058969));
        string ls_str_Separator = GetArgumentByName(StringLookup.qp(-1482061362), StringLookup.qp(-1482061353), false);

        // In glob mode this sequence is lazy; Any() below and the Skip in runCore each enumerate
        // the directory again.
        g_ie_DistributeItems_ = enumerateItems(ls_str_Patterns, ls_b_Recursive, ls_str_Separator);

        if (!g_ie_DistributeItems_.Any())
        {
            throw new k_ClientJobException(this, StringLookup.qp(-1482063222), e_JobResult.NotFound);
        }

        g_str_DestinationUrl_ = GetArgumentByName(StringLookup.qp(-1482063133), string.Empty, true);

        if (!string.IsNullOrEmpty(g_str_DestinationUrl_))
        {
            // The destination is stored with forward slashes and no leading slash; the
            // trailing-slash flag is set, so file names can be appended directly.
            g_str_DestinationUrl_ = normalizePath(ls_b_ExpandVariables ? g_env_Environment_.ExpandUserVariables(g_str_DestinationUrl_) : g_str_DestinationUrl_, false, true);
        }

        g_b_UsePatterns_ = GetArgumentByName(StringLookup.qp(-1482061467), StringLookup.qp(-1482059254), false).EqualsCI(StringLookup.qp(-1482058969));
        g_b_Silent_ = GetArgumentByName(StringLookup.qp(-1482063158), StringLookup.qp(-1482059254), true).EqualsCI(StringLookup.qp(-1482058969));

        // Silent mode deletes the destination tree, so after stripping these tokens the
        // destination must still contain non-whitespace text.
        string ls_str_StrippedDestination = g_str_DestinationUrl_.Replace(StringLookup.qp(-1482050545), string.Empty).Replace(StringLookup.qp(-1482059657), string.Empty);

        if (g_b_Silent_ && string.IsNullOrWhiteSpace(ls_str_StrippedDestination))
        {
            throw new k_ClientJobException(this, StringLookup.qp(-1482063142), e_JobResult.InvalidArgument);
        }

        g_b_ReplaceExisting_ = GetArgumentByName(StringLookup.qp(-1482063358), StringLookup.qp(-1482059254), true).EqualsCI(StringLookup.qp(-1482058969));
        g_b_IgnoreUploadWindow_ = GetArgumentByName(StringLookup.qp(-1482063342), StringLookup.qp(-1482059254), true).EqualsCI(StringLookup.qp(-1482058969));
        g_b_ErrorAsSuccess_ = GetArgumentByName(StringLookup.qp(-1482061687), StringLookup.qp(-1482059254), true).EqualsCI(StringLookup.qp(-1482058969));
        g_b_IdleTimeout_ = GetArgumentByName(StringLookup.qp(-1482061586), StringLookup.qp(-1482059254), true).EqualsCI(StringLookup.qp(-1482058969));

        string ls_str_Timeout = GetArgumentByName(StringLookup.qp(-1482061628), StringLookup.qp(-1482061781), true);

        int ls_n_Timeout;

        if (!int.TryParse(ls_str_Timeout, out ls_n_Timeout))
        {
            throw new k_ClientJobException(this, StringLookup.qp(-1482061785) + ls_str_Timeout + StringLookup.qp(-1482061808), e_JobResult.InvalidArgument);
        }

        g_tm_Timeout_ = TimeSpan.FromSeconds(ls_n_Timeout);

        // Restores resume state saved by saveState. int.Parse throws on a malformed stored value,
        // unlike the TryParse used for the timeout.
        g_n_ItemIndex_ = int.Parse(GetArgumentByName(StringLookup.qp(-1482061113), StringLookup.qp(-1482061728), true));
        g_tm_EllaspedTime_ = TimeSpan.FromSeconds(int.Parse(GetArgumentByName(StringLookup.qp(-1482061280), StringLookup.qp(-1482061703), true)));
    }

    /// <summary>
    /// Uses glob matching when a pattern contains * or ? or the search is recursive. Otherwise the
    /// patterns are taken as literal relative names.
    /// </summary>
    private IEnumerable<string> enumerateItems(string a_str_Patterns, bool a_b_Recursive, string a_str_Separator)
    {
        if ((a_str_Patterns.Contains('*') || a_str_Patterns.Contains('?')) | a_b_Recursive)
        {
            // The root length includes the trailing separator, so removing it leaves a relative
            // path: with root "C:\data" the length is 8, and "C:\data\a\b.txt" becomes "a\b.txt".
            int ls_n_RootLength = g_str_LocalFolder_.EnsureEnds(Path.DirectorySeparatorChar).Length;

            GlobOptions ls_go_Options = new GlobOptions();
            ls_go_Options.Evaluation.CaseInsensitive = true;

            bool ls_b_HasFolders = false;

            List<Glob> ls_l_Globs = new List<Glob>();

            foreach (string ls_str_Pattern in a_str_Patterns.Split(new[] { a_str_Separator }, StringSplitOptions.None))
            {
                string ls_str_Trimmed = ls_str_Pattern.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                // A pattern with a directory part forces a search of all subdirectories, even when
                // the search is not recursive.
                ls_b_HasFolders = ls_b_HasFolders || !string.IsNullOrEmpty(Path.GetDirectoryName(ls_str_Trimmed));

                Glob ls_gl_Glob = Glob.Parse(a_b_Recursive ? StringLookup.qp(-1482058708) + ls_str_Trimmed : ls_str_Trimmed, ls_go_Options);

                ls_l_Globs.Add(ls_gl_Glob);
            }

            // Every file under the searched depth is matched against all globs,
            // case-insensitively, and kept if any glob matches. The final TrimStart('/') strips
            // leading slashes so the results are relative to the local folder.
            return Directory.EnumerateFiles(g_str_LocalFolder_, StringLookup.qp(-1482049057),
                    a_b_Recursive | ls_b_HasFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Select(a_str_File => (a_b_Recursive ? StringLookup.qp(-1482059657) : string.Empty)
                    + a_str_File.Remove(0, ls_n_RootLength).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
                .Where(a_str_File => ls_l_Globs.Any(a_gl_Glob => a_gl_Glob.IsMatch(a_str_File)))
                .Select(a_str_File => a_str_File.TrimStart('/'));
        }

        // In literal mode names are not checked against the disk here; a missing file surfaces
        // later in runCore.
        List<string> ls_l_Items = new List<string>();

        foreach (string ls_str_Item in a_str_Patterns.Split(new[] { a_str_Separator }, StringSplitOptions.None))
        {
            string ls_str_Normalized = normalizePath(ls_str_Item, false, false);

            // Empty entries, for example from a trailing or doubled separator, are dropped.
            if (!string.IsNullOrEmpty(ls_str_Normalized))
            {
                ls_l_Items.Add(ls_str_Normalized);
            }
        }

        return ls_l_Items.ToArray();
    }

    /// <summary>
    /// Converts backslashes to forward slashes after trimming whitespace, then adds or strips the
    /// leading and trailing slash as requested. For example, " \out\data\ " with both flags false
    /// becomes "out/data" on Windows.
    /// </summary>
    private static string normalizePath(string a_str_Path, bool a_b_LeadingSlash, bool a_b_TrailingSlash)
    {
        a_str_Path = a_str_Path.Trim().Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        if (a_b_LeadingSlash)
        {
            a_str_Path = a_str_Path.EnsureStarts(Path.AltDirectorySeparatorChar);
        }

        if (!a_b_LeadingSlash)
        {
            a_str_Path = a_str_Path.TrimStart(Path.AltDirectorySeparatorChar);
        }

        if (a_b_TrailingSlash)
        {
            a_str_Path = a_str_Path.EnsureEnds(Path.AltDirectorySeparatorChar);
        }

        if (!a_b_TrailingSlash)
        {
            a_str_Path = a_str_Path.TrimEnd(Path.AltDirectorySeparatorChar);
        }

        return a_str_Path;
    }

    #endregion

    #region Nested Types


    /// <summary>
    /// Carries the HTTP status code of a failed WebDAV call so runCore and uploadFile can treat 401
    /// differently from other failures.
    /// </summary>
    private sealed class WebDavException : Exception
    {
        private int g_n_StatusCode_;

        public WebDavException(int a_n_StatusCode, string a_str_Message)
            : base(a_str_Message)
        {
            SetStatusCode(a_n_StatusCode);
        }

        public int GetStatusCode()
        {
            return g_n_StatusCode_;
        }

        public void SetStatusCode(int a_n_StatusCode)
        {
            g_n_StatusCode_ = a_n_StatusCode;
        }
    }

    #endregion
}
