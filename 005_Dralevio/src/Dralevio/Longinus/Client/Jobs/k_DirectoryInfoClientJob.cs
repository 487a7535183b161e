/*
 * Collects information about a directory and sends it back to the job's sender, and the work can
 * be aborted. RunMethod reads and normalises the arguments, maps the DetailsFilter text onto a
 * detail level and starts GetDirectoryInfo as background work, keeping its task in m_RunningTask.
 * It then waits at most ten seconds before reporting success, and the work may go on after that.
 * AbortMethod cancels the shared token source. GetDirectoryInfo turns that cancellation, or any
 * other error, into the job's state, error message and result.
 */
using Microsoft;

using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dralevio.Longinus.Client.Jobs;

[SuppressMessage("Usage", "CA2249:Consider using \'string.Contains\' instead of \'string.IndexOf\'", Justification = "<Pending>")]
public class k_DirectoryInfoClientJob : k_ClientJobBase
{
    public const string JobName = "DirectoryInfoJob";
    #region Fields

    /// <summary>
    /// Each job instance has one token source. Its token is given to the command and checked before
    /// sending, and AbortMethod is what cancels it.
    /// </summary>
    private readonly CancellationTokenSource m_CancellationTokenSource = new CancellationTokenSource();

    private static readonly ILogger s_Logger;

    private readonly IEnvironmentDescription m_EnvironmentDescription;

    /// <summary>
    /// AbortMethod sets this just before cancelling, so the cancellation handler can tell an
    /// explicit abort from any other cancellation.
    /// </summary>
    private bool m_Aborted;

    /// <summary>
    /// Starts as a completed task and is replaced by the running GetDirectoryInfo task once
    /// RunMethod has started it.
    /// </summary>
    private Task m_RunningTask = Task.CompletedTask;

    /// <summary>
    /// Initializes the <see cref="k_DirectoryInfoClientJob"/> class.
    /// </summary>
    /// <exception cref="TypeInitializationException">
    /// The type initializer for <see cref="k_DirectoryInfoClientJob"/> throws an exception.
    /// </exception>
    [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<Pending>")]
    static k_DirectoryInfoClientJob()
    {
        var logFac = LoggerFactory.Default;

        s_Logger = logFac.Create("LonginusClient");
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="k_DirectoryInfoClientJob"/> class.
    /// </summary>
    /// <param name="ak_EnvironmentDescription">
    /// The <see cref="IEnvironmentDescription"/>.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <c>ak_EnvironmentDescription</c> is <see langword="null"/>.
    /// </exception>
    [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<Pending>")]
    public k_DirectoryInfoClientJob(IEnvironmentDescription ak_EnvironmentDescription) : base(JobName)
    {
        Requires.NotNull(ak_EnvironmentDescription, nameof(ak_EnvironmentDescription));
        m_EnvironmentDescription = ak_EnvironmentDescription;
    }

    /// <inheritdoc/>
    protected override Task<bool> AbortMethod()
    {
        // Only the first abort acts. Once cancellation has been requested, later calls leave
        // m_Aborted and the token as they are and still return true.
        if (m_RunningTask != null && m_CancellationTokenSource != null && !m_CancellationTokenSource.IsCancellationRequested)
        {
            m_Aborted = true;
            m_CancellationTokenSource.Cancel();
        }

        return Task.FromResult(true);
    }

    /// <inheritdoc/>
    [SuppressMessage("Style", "IDE0028:Simplify collection initialization", Justification = "<Pending>")]
    [SuppressMessage("Style", "IDE0090:Use \'new(...)\'", Justification = "<Pending>")]
    [SuppressMessage("Usage", "Dralevio:ForbidClassesWithoutSealedFix:Instantiate Dralevio.Longinus.Client.Net.k_ClientJobException", Justification = "<Pending>")]
    protected override async Task<bool> RunMethod(ISuspendNextJob suspender)
    {
        // Path expansion stays on unless ExpandVars is given as something other than 'true' in any
        // letter case. For example, 'TRUE' keeps it on and 'no' turns it off.
        bool fExpandPath = (GetArgumentByName("ExpandVars", "True").ToLower() == "true");
        string directory = GetArgumentAsPathByName("Path");

        if (directory == null)
        {
            throw new k_ClientJobException(this, "Path argument is required", e_JobResult.ArgumentMissing);
        }

        directory = fExpandPath ? m_EnvironmentDescription.ExpandPath(directory) : directory;

        var detailsFilter = GetArgumentByName("DetailsFilter");

        var dateType = GetArgumentByName("DateType", "none", false).ToLower();

        string searchMask = GetArgumentByName("searchmask", null, false);
        // The time border defaults to 0 seconds and the count limit to -1. Both are passed
        // unchanged to the command.
        long timeBorderInSeconds = GetArgumentByName("timeBorderInSeconds", 0L);
        long countLimit = GetArgumentByName("countLimit", -1L);

        e_DirectoryInfoDetails e_details;

        // A missing DetailsFilter gives Info. Otherwise the text is matched by its length first.
        // One character: 'c' or 'd' gives Details and 'r' gives JustOne. Nine characters are
        // judged by their first letter alone in the same way, except that 'c' is not listed. Ten
        // characters must equal 'cumulative', and three must equal 'all', to give Details.
        // Everything else, including any other length, falls to Info.
        if (detailsFilter != null)
        {
            switch (detailsFilter.Length)
            {
                case 1:
                    switch (detailsFilter[0])
                    {
                        case 'c':
                        case 'd':
                            e_details = e_DirectoryInfoDetails.Details;
                            break;
                        case 'r':
                            e_details = e_DirectoryInfoDetails.JustOne;
                            break;
                        default:
                            e_details = e_DirectoryInfoDetails.Info;
                            break;

                    }

                    break;

                // For example, a nine-character value starting with 'r' gives JustOne whatever its
                // other letters are, while one starting with 'c' gives Info.
                case 9:
                    switch (detailsFilter[0])
                    {
                        case 'd':
                            e_details = e_DirectoryInfoDetails.Details;
                            break;

                        case 'r':
                            e_details = e_DirectoryInfoDetails.JustOne;
                            break;
                        default:
                            e_details = e_DirectoryInfoDetails.Info;
                            break;
                    }

                    break;

                case 10:

                    if (detailsFilter == "cumulative")
                    {
                        e_details = e_DirectoryInfoDetails.Details;
                    }
                    else
                    {
                        e_details = e_DirectoryInfoDetails.Info;
                    }

                    break;

                case 3:
                    if (detailsFilter == "all")
                    {
                        e_details = e_DirectoryInfoDetails.Details;
                    }
                    else
                    {
                        e_details = e_DirectoryInfoDetails.Info;
                    }

                    break;

                default:
                    e_details = e_DirectoryInfoDetails.Info;
                    break;
            }
        }
        else
        {
            e_details = e_DirectoryInfoDetails.Info;
        }

        // StartNew with an async lambda yields a Task<Task>. Awaiting it returns the inner task,
        // which is the actual directory work and is what m_RunningTask then holds.
        m_RunningTask = await Task.Factory.StartNew(async () =>
        {
            s_Logger.Info($"Collect directory information for directory: {directory}");

            await GetDirectoryInfo(directory, e_details, searchMask, timeBorderInSeconds, countLimit);
        });

        // Whichever finishes first ends the wait: the work or a ten-second delay. The delay
        // cancels nothing, so after ten seconds RunMethod returns true while the work carries on
        // and sets the state itself later.
        await Task.WhenAny(m_RunningTask, Task.Delay(TimeSpan.FromSeconds(10)));

        return true;
    }


    /// <summary>
    /// Creates and sends the directory information command.
    /// </summary>
    /// <param name="directory">
    /// Full path of the directory.
    /// </param>
    /// <param name="details">
    /// The <see cref="e_DirectoryInfoDetails"/>.
    /// </param>
    /// <param name="searchMask">
    /// The file mask, which should be used for filtering.
    /// </param>
    /// <param name="timeBorderInSeconds">
    /// A timespan. Depending on the sort order (descending/ascending/invalid) against to midnight the files should be searched.
    /// </param>
    /// <param name="countLimit">
    /// a counter (limit) which files/folders should be checked.
    /// </param>
    [SuppressMessage("Usage", "Dralevio:ForbidClassesWithoutSealedFix:Instantiate Dralevio.Longinus.Common.k_ClientCommand", Justification = "<Pending>")]
    private async Task GetDirectoryInfo(string directory, e_DirectoryInfoDetails details, string searchMask,
        long timeBorderInSeconds, long countLimit)
    {
        // Yields at once, so the caller of StartNew gets the inner task back before the command is
        // built and sent.
        await Task.Delay(1);

        try
        {
            using(var command = Connection.CommandFactory.DirectoryInfoClientCommand(directory, details,
                searchMask, timeBorderInSeconds, countLimit, m_CancellationTokenSource.Token))
            {
                m_CancellationTokenSource.Token.ThrowIfCancellationRequested();
                await Connection.SendCommandAsync(command, SenderAddress);
            }

            // Ended is set only after a successful send; the error paths below set their own
            // state.
            this.State = e_JobExecutionState.Ended;

            s_Logger.Info("Directory info collection is complete.");
        }
        catch(OperationCanceledException)
        {
            // Both branches set Aborted. Only the message differs, depending on whether
            // AbortMethod asked for the cancellation.
            if (m_Aborted)
            {
                s_Logger.Info("Execution of DirectoryInfoJob was aborted!");
                State = e_JobExecutionState.Aborted;
                ErrorMessage = "DirectoryInfoJob aborted";
            }
            else
            {
                s_Logger.Info("Execution of DirectoryInfoJob was interrupted!");
                State = e_JobExecutionState.Aborted;
                ErrorMessage = "Interruption timeout: DirectoryInfoJob was interrupted because the execution time limit was exceeded";
            }
        }
        catch(Exception exception)
        {
            // Any other failure ends the job as Failed, keeping the exception's message and the
            // error code that GetErrorCode returns for it.
            s_Logger.Info(exception, "Could not get directory info for directory '{0}: {1}'!", directory,
                exception.Message);
            this.Result = e_JobResult.Failed;
            ErrorMessage = "Failed to fetch directory info: " + exception.Message;
            ErrorCode = GetErrorCode(exception);
            State = e_JobExecutionState.Ended;
        }
    }

    #endregion
}
