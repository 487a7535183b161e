/*
 * Runs one file operation for the client job framework: copy, move, rename, delete or directory
 * creation. Each run first reads and validates the job arguments into the fields, then builds a
 * concrete file action from them, expanding * and ? patterns into file lists, and starts that
 * action on a separate task. The action records its outcome in State, Result and ErrorMessage when
 * it ends, while RunMethod returns when the action ends or ten seconds pass, whichever is first.
 * AbortMethod cancels the shared token source and flags the cancellation as user-initiated so the
 * outcome message can say so.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DotNet.Globbing;
using Microsoft;
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Jobs
{
    public class FileActionClientJob : k_ClientJobBase
    {
        /// <summary>
        /// Same value the constructor passes to the base class.
        /// </summary>
        public const string JobName = ClientJobName.FileAction;
        #region Private Fields

        private static readonly ILogger Logger = LoggerFactory.Default.Create("LonginusClientFileActionJobLogger");
        /// <summary>
        /// Used only when expanding variables in the source and destination paths.
        /// </summary>
        private readonly IEnvironmentDescription _environmentDescription;
        /// <summary>
        /// Parsed action for the current run; InternalReset sets it to None, then to the parsed
        /// value, at the start of every run.
        /// </summary>
        private FileActionJob _job;
        /// <summary>
        /// Created once per instance; its token goes to the running action and AbortMethod cancels
        /// it.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Starts as a completed task and later holds the inner task that runs the file action,
        /// which RunMethod waits on.
        /// </summary>
        private Task _task = Task.CompletedTask;
        /// <summary>
        /// Argument values for the current run; InternalReset fills them before
        /// MakeFileActionObject reads them.
        /// </summary>
        private string _argSourcePath;
        private string _argDestinationPath;
        private string _argNewname;
        private bool _argOverwrite;
        private bool _argAllowReadonly;
        private bool _argAllowCrossDrive;
        /// <summary>
        /// Set by AbortMethod before cancelling, so ExecuteFileActionAsync can tell a user abort
        /// from any other cancellation.
        /// </summary>
        private bool _abortedByUser;

        #endregion

        #region Public Types

        /// <summary>
        /// None marks an action string that GetJobFromParameter did not recognise; InternalReset
        /// rejects it and MakeFileActionObject throws for it.
        /// </summary>
        public enum FileActionJob
        {
            Move,
            Rename,
            Copy,
            Delete,
            MakeDir,
            None
        }

        #endregion

        #region Public Properties

        #endregion

        #region Constructors

        public FileActionClientJob(IEnvironmentDescription environmentDescription) : base(ClientJobName.FileAction)
        {
            // Rejects null, because InternalReset passes this description to every path expansion.
            Requires.NotNull(environmentDescription, nameof(environmentDescription));
            _environmentDescription = environmentDescription;
        }

        #endregion

        #region Protected Methods

        protected override async Task<bool> RunMethod(ISuspendNextJob suspender)
        {
            // Must come first: it parses and validates the arguments, throwing
            // k_ClientJobException for a missing or bad one before the state changes to Running.
            InternalReset();
            State = e_JobExecutionState.Running;
            try
            {
                // Building the action checks paths and expands patterns, so a
                // FileNotFoundException or other IOException (DirectoryNotFoundException included)
                // raised here becomes a job exception with NoSuchDirOrFile below.
                var fileAction = MakeFileActionObject(_job, _argOverwrite, _argAllowReadonly, _argAllowCrossDrive, _argSourcePath, _argDestinationPath, _argNewname);
                // StartNew with an async lambda yields a Task<Task>; awaiting it gives the inner
                // task, so _task stands for the whole file action rather than just its start.
                _task = await Task.Factory.StartNew(async () =>
                {
                    Logger.Info("FileActionClientJob execute: {0} {1} {2} ", _job, _argSourcePath, _argDestinationPath);
                    await ExecuteFileActionAsync(fileAction);
                });
            }
            catch (FileNotFoundException x)
            {
                throw new k_ClientJobException(this, x.Message, e_JobResult.NoSuchDirOrFile);
            }
            catch (IOException x)
            {
                throw new k_ClientJobException(this, "I/O-Error: " + x.Message, e_JobResult.NoSuchDirOrFile);
            }
            // A longer action keeps running after RunMethod returns true and reports its outcome
            // through State later.
            await Task.WhenAny(_task, Task.Delay(TimeSpan.FromSeconds(10))); // We give the task additional 10sec before finishing the job (success squelches the exception)
            return true;
        }

        /// <summary>
        /// Chooses the concrete action from the job kind and the shape of the paths. Example:
        /// Rename with source C:\a\dir (an existing directory), destination C:\b\newdir and no new
        /// name becomes a MoveDirAction into C:\b named newdir.
        /// </summary>
        private static FileActionBase MakeFileActionObject(FileActionJob job, bool overwrite, bool removeReadOnly, bool moveCrossDriveAllowed, string srcPath, string destPath, string newname)
        {
            // A trailing separator (Path.GetFileName returns empty) or an existing directory makes
            // the source count as a directory.
            bool srcIsDirectory = string.IsNullOrEmpty(Path.GetFileName(srcPath)) || Directory.Exists(srcPath);
            // The destination counts as a parent folder when the source is a directory or the
            // destination ends with a separator.
            bool destIsParent = srcIsDirectory || string.IsNullOrEmpty(Path.GetFileName(destPath));
            if (job == FileActionJob.Rename && srcIsDirectory && string.IsNullOrEmpty(newname))
            {
                // For a directory rename, the last segment of the destination becomes the new name
                // and the rest becomes the parent folder.
                newname = Path.GetFileName(destPath);
                destPath = Path.GetDirectoryName(destPath);
            }

            switch (job)
            {
                case FileActionJob.Rename:
                case FileActionJob.Move:
                    if (srcIsDirectory)
                    {
                        return new MoveDirAction(overwrite, removeReadOnly, moveCrossDriveAllowed, srcPath, destPath, newname);
                    }
                    // A source with * or ? becomes a list of source and destination file pairs;
                    // otherwise a single file is moved.
                    IEnumerable<Tuple<string, string>> directoryContentsMove;
                    if (IsGlobbingExpression(srcPath, destPath, out directoryContentsMove))
                    {
                        return new FileMoveAction(overwrite, removeReadOnly, moveCrossDriveAllowed, directoryContentsMove);
                    }
                    string destFileMove = BuildDestFilePath(srcPath, destPath, destIsParent);
                    return new MoveFileAction(overwrite, removeReadOnly, moveCrossDriveAllowed, srcPath, destFileMove);
                case FileActionJob.Copy:
                    if (srcIsDirectory)
                    {
                        return new CopyDirAction(overwrite, removeReadOnly, srcPath, destPath, newname);
                    }
                    IEnumerable<Tuple<string, string>> directoryContentsCopy;
                    if (IsGlobbingExpression(srcPath, destPath, out directoryContentsCopy))
                    {
                        return new CopyDirContentsAction(overwrite, removeReadOnly, directoryContentsCopy);
                    }
                    string destFileCopy = BuildDestFilePath(srcPath, destPath, destIsParent);
                    return new CopyFileAction(overwrite, removeReadOnly, srcPath, destFileCopy);
                case FileActionJob.Delete:
                    IEnumerable<string> directoryContents;
                    // Patterns are expanded only for non-directory sources, and pattern matches
                    // skip the existence check below.
                    if (!srcIsDirectory && IsGlobbingExpression(srcPath, out directoryContents))
                    {
                        return new FileDeletionJob(removeReadOnly, directoryContents);
                    }
                    // A plain path must exist as file or directory, otherwise
                    // FileNotFoundException is thrown and RunMethod maps it to NoSuchDirOrFile.
                    if (!File.Exists(srcPath) && !Directory.Exists(srcPath))
                    {
                        throw new FileNotFoundException("File or directory was not found.", srcPath);
                    }
                    return new FileDeletionJob(removeReadOnly, new[] {srcPath});
                case FileActionJob.MakeDir:
                    // Only the destination path is used; the source argument plays no part in
                    // directory creation.
                    return new DirectoryEnsureAction(overwrite, removeReadOnly, destPath);
                default:
                    throw new Exception("Unknown FileActionJob value");
            }
        }

        /// <summary>
        /// Example: source C:\a\x.txt with destination D:\out\ (a parent) gives D:\out\x.txt; with
        /// destination D:\out\y.txt (not a parent) the destination is used unchanged.
        /// </summary>
        private static string BuildDestFilePath(string sourcePath, string destPath, bool destIsParent)
        {
            string destFilePath = destPath;
            if (destIsParent)
            {
                string fileName = Path.GetFileName(sourcePath);
                destFilePath = Path.Combine(destPath, fileName);
            }
            return destFilePath;
        }

        /// <summary>
        /// Runs on the task started by RunMethod and catches every exception, so the outcome is
        /// recorded only in State, Result, ErrorMessage and ErrorCode and never rethrown.
        /// </summary>
        private async Task ExecuteFileActionAsync(FileActionBase action)
        {
            try
            {
                await action.ExecuteAsync(_cts.Token);
                State = e_JobExecutionState.Finished;
                Logger.Info("FileActionClientJob finished successfully");
            }
            catch (OperationCanceledException)
            {
                // Both kinds of cancellation end in the Aborted state; only the message differs.
                if (_abortedByUser)
                {
                    Logger.Info("FileActionClientJob was aborted by the user");
                    State = e_JobExecutionState.Aborted;
                    ErrorMessage = "The file action was aborted by the user";
                }
                else
                {
                    Logger.Info("FileActionClientJob was canceled");
                    State = e_JobExecutionState.Aborted;
                    ErrorMessage = "The file action was canceled";
                }
            }
            catch (Exception x)
            {
                // Any other failure leaves the job Finished rather than Aborted, marked with
                // GeneralError and an error code derived from the exception.
                Logger.Info(x, "FileActionClientJob {0} failed for {1} {2}: {3}", action, _argSourcePath, _argDestinationPath, x.Message);
                Result = e_JobResult.GeneralError;
                ErrorMessage = "I/O-Error: " + x.Message;
                ErrorCode = GetErrorCode(x);
                State = e_JobExecutionState.Finished;
            }
        }

        protected override Task<bool> AbortMethod()
        {
            // Cancels only once; the flag is set before Cancel so the catch in
            // ExecuteFileActionAsync already sees it when the cancellation arrives.
            if (_task != null && _cts != null && !_cts.IsCancellationRequested)
            {
                _abortedByUser = true;
                _cts.Cancel();
            }
            return Task.FromResult(true);
        }

        private void InternalReset()
        {
            // Clears the previous run's values before re-reading the arguments for this run.
            _job = FileActionJob.None;
            _argSourcePath = string.Empty;
            _argDestinationPath = string.Empty;
            _argOverwrite = false;
            _argAllowReadonly = true;

            string strAction;
            // The action argument is required; its absence fails with NotFound, while an
            // unrecognised value fails below with ParameterMissing.
            if (!Arguments.TryGetValue(ClientJobArgumentName.FileAction, out strAction))
            {
                throw new k_ClientJobException(this, "An action for the file action client job command is not specified", e_JobResult.NotFound);
            }

            _job = GetJobFromParameter(strAction);
            if (_job == FileActionJob.None)
            {
                throw new k_ClientJobException(this, "Unknown action: " + strAction + " for the file action client job command", e_JobResult.ParameterMissing);
            }

            // Variable expansion is on by default: only an explicit ExpandVars value other than 1
            // turns it off.
            var expandVar = GetArgumentByName(ClientJobArgumentName.ExpandVars, "1", true).ToLower() == "1";
            _argSourcePath = GetArgumentAsPathByName(ClientJobArgumentName.SrcPath);
            _argDestinationPath = GetArgumentAsPathByName(ClientJobArgumentName.DestPath);
            // Empty paths stay empty so the presence checks below can detect them; non-empty ones
            // are expanded through the environment description when expansion is on.
            _argSourcePath = !string.IsNullOrEmpty(_argSourcePath) ? expandVar ? PathHelper.ExpandPath(_argSourcePath, _environmentDescription) : _argSourcePath : string.Empty;
            _argDestinationPath = !string.IsNullOrEmpty(_argDestinationPath) ? expandVar ? PathHelper.ExpandPath(_argDestinationPath, _environmentDescription) : _argDestinationPath : string.Empty;
            _argNewname = GetArgumentAsPathByName(ClientJobArgumentName.Newname);
            // Every action except MakeDir needs a source path, and it must pass the IsRelativePath
            // check.
            if (_job != FileActionJob.MakeDir)
            {
                if (string.IsNullOrEmpty(_argSourcePath))
                {
                    throw new k_ClientJobException(this, "Missing source_path parameter", e_JobResult.NotFound);
                }
                if (PathHelper.IsRelativePath(_argSourcePath))
                {
                    throw new k_ClientJobException(this, "The source path should not be an URL", e_JobResult.SrcPathIsUrl);
                }
            }
            // Every action except Delete needs a destination path, which must also pass both
            // PathHelper checks.
            if (_job != FileActionJob.Delete)
            {
                if (string.IsNullOrEmpty(_argDestinationPath))
                {
                    throw new k_ClientJobException(this, "Missing destination_path parameter", e_JobResult.NotFound);
                }
                if (PathHelper.IsRelativePath(_argDestinationPath))
                {
                    throw new k_ClientJobException(this, "The destination path should not be an URL", e_JobResult.SrcPathIsUrl);
                }
                if (PathHelper.ContainsInvalidFileNameChars(_argDestinationPath))
                {
                    throw new k_ClientJobException(this, "The destination path must be relative", e_JobResult.NotFound);
                }
            }
            // Each flag is on only when its argument is 1; an absent argument defaults to 0, which
            // leaves it off.
            var inputArg = GetArgumentByName(ClientJobArgumentName.Overwrite, "0", true);
            _argOverwrite = inputArg.ToLower() == "1";
            inputArg = GetArgumentByName(ClientJobArgumentName.AllowReadonly, "0", true);
            _argAllowReadonly = inputArg.ToLower() == "1";
            inputArg = GetArgumentByName(ClientJobArgumentName.MoveCrossDrive, "0", true);
            _argAllowCrossDrive = string.Equals(inputArg, "1", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps the short or long action word to the enum, matching case-sensitively, so cp and
        /// copy give Copy while Copy gives None. An empty string throws instead of returning None.
        /// </summary>
        private static FileActionJob GetJobFromParameter(string strAction)
        {
            if (string.IsNullOrEmpty(strAction))
            {
                throw new ArgumentNullException("The job parameter is empty");
            }
            
            switch (strAction)
            {
                case "cp":
                case "copy":
                    return FileActionJob.Copy;
                case "mv":
                case "move":
                    return FileActionJob.Move;
                case "ren":
                case "rename":
                    return FileActionJob.Rename;
                case "rm":
                case "remove":
                    return FileActionJob.Delete;
                case "md":
                case "mkdir":
                    return FileActionJob.MakeDir;
            }
            return FileActionJob.None;
        }

        /// <summary>
        /// Removes the first N characters from the start, where N is the length of the base path
        /// Also removes any leading directory separator from the resulting substring.
        /// </summary>
        /// <param name="path">Path to truncate. E.g. "C:\\htdocs\\foo-service\\admin\\index.php"</param>
        private static string RemoveBasePath(string path, int truncateAt)
        {
            // Example: C:\logs\sub\a.txt with truncateAt 7 (the length of C:\logs) becomes
            // \sub\a.txt and then sub\a.txt.
            return path.Remove(0, truncateAt).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Expands a pattern source into absolute file paths. Example: C:\logs\*.txt has its first
        /// wildcard at index 8, so the base folder is C:\logs and the remaining pattern is *.txt;
        /// that pattern has no folder part, so only the top level is searched.
        /// </summary>
        private static bool IsGlobbingExpression(string sourcePath, out IEnumerable<string> sources)
        {
            // A source without a folder part throws rather than returning false.
            if (string.IsNullOrEmpty(Path.GetDirectoryName(sourcePath)))
            {
                throw new ArgumentException("Sourcepath is empty", nameof(sourcePath));
            }
            sources = null;
            int globCharPos = sourcePath.IndexOfAny(new[] {'*', '?'});
            if (globCharPos == -1)
            {
                return false;
            }
            // The folder holding the part before the first wildcard is the search root; everything
            // after it, folders included, is matched by the glob.
            string sourceParentDir = Path.GetDirectoryName(sourcePath.Substring(0, globCharPos));
            if (sourceParentDir == null)
            {
                throw new IOException("Source directory is incorrect");
            }
            string searchRest = sourcePath.Substring(sourceParentDir.Length).TrimStart(Path.DirectorySeparatorChar);
            if (!Directory.Exists(sourceParentDir))
            {
                throw new DirectoryNotFoundException("Directory was not found in " + sourceParentDir);
            }
            // A folder part in the remaining pattern, such as **\*.txt, switches to searching all
            // subdirectories.
            bool recursive = !string.IsNullOrEmpty(Path.GetDirectoryName(searchRest));
            int sourceParentDirLength = sourceParentDir.Length;
            var options = new GlobOptions();
            // Matching ignores case.
            options.Evaluation.CaseInsensitive = true;
            Glob glob = Glob.Parse(searchRest, options);
            string relativeFilePath(string absoluteFilePath) => RemoveBasePath(absoluteFilePath, sourceParentDirLength);
            string absolutePath(string relativePath) => Path.Combine(sourceParentDir, relativePath);
            // The glob is matched against paths relative to the base folder; the query is
            // deferred, so files are listed and matched when the result is enumerated.
            sources = Directory.EnumerateFiles(sourceParentDir, "*.*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Select(relativeFilePath)
                .Where(glob.IsMatch)
                .Select(absolutePath);
            return true;
        }

        /// <summary>
        /// Same expansion as the overload above, but pairs each match with a destination under
        /// destDir that keeps its relative path. Example: with base C:\logs, the match sub\a.txt
        /// pairs C:\logs\sub\a.txt with destDir\sub\a.txt.
        /// </summary>
        private static bool IsGlobbingExpression(string sourcePath, string destDir, out IEnumerable<Tuple<string, string>> filePaths)
        {
            if (string.IsNullOrEmpty(Path.GetDirectoryName(sourcePath)))
            {
                throw new ArgumentException("Sourcepath is empty", nameof(sourcePath));
            }
            filePaths = null;
            int globCharPos = sourcePath.IndexOfAny(new[] {'*', '?'});
            if (globCharPos == -1)
            {
                return false;
            }
            string sourceParentDir = Path.GetDirectoryName(sourcePath.Substring(0, globCharPos));
            if (sourceParentDir == null)
            {
                throw new IOException("Source directory is incorrect");
            }
            string searchRest = sourcePath.Substring(sourceParentDir.Length).TrimStart(Path.DirectorySeparatorChar);
            if (!Directory.Exists(sourceParentDir))
            {
                throw new DirectoryNotFoundException("Directory was not found in " + sourceParentDir);
            }
            bool searchRecursive = !string.IsNullOrEmpty(Path.GetDirectoryName(searchRest));
            int sourceParentDirLength = sourceParentDir.Length;
            var options = new GlobOptions();
            options.Evaluation.CaseInsensitive = true;
            Glob glob = Glob.Parse(searchRest, options);
            Tuple<string, string> absolutePaths(string f) => new Tuple<string, string>(Path.Combine(sourceParentDir, f),Path.Combine(destDir, f));
            string relativePath(string f) => RemoveBasePath(f, sourceParentDirLength);
            filePaths = Directory.EnumerateFiles(sourceParentDir, "*.*", searchRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Select(relativePath)
                .Where(glob.IsMatch)
                .Select(absolutePaths);
            return true;
        }

        #endregion
    }
}
