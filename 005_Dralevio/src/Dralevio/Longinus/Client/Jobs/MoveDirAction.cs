/*
 * Moves a directory into a destination parent folder, optionally under a new name. The constructor
 * fixes the source, the parent and the final name; ExecuteAsync then picks one of three ways to
 * move: copy and delete across drives when allowed, Directory.Move when overwriting is off, or
 * FileHelper's asynchronous move when it is on.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft;

namespace Dralevio.Longinus.Client.Jobs
{
    public class MoveDirAction : FileActionBase
    {
        #region Private Fields

        private readonly bool _overwriteAllowed;
        private readonly string _newDirNameInDestPath;
        private readonly bool _removeReadonly;
        private readonly bool _moveCrossDriveAllowed;
        private readonly string _srcPath;
        private readonly string _destParentDirPath;

        #endregion

        #region Constructors

        public MoveDirAction(bool overwrite, bool removeReadOnly, bool moveCrossDriveAllowed, string srcPath, string destParentDirPath, string newDirNameInDestPath = null)
        {
            Requires.NotNullOrEmpty(srcPath, nameof(srcPath));
            Requires.NotNullOrEmpty(destParentDirPath, nameof(destParentDirPath));

            _overwriteAllowed = overwrite;
            _removeReadonly = removeReadOnly;
            _moveCrossDriveAllowed = moveCrossDriveAllowed;

            _srcPath = srcPath;
            _destParentDirPath = destParentDirPath;
            // Without a new name the source's last segment is kept after trailing separators are
            // trimmed, so C:\data\logs\ gives logs; a source with no last segment throws
            // DirectoryNotFoundException.
            _newDirNameInDestPath = newDirNameInDestPath ?? Path.GetFileName(srcPath.TrimEnd(Path.AltDirectorySeparatorChar,Path.DirectorySeparatorChar));
            if (string.IsNullOrEmpty(_newDirNameInDestPath))
            {
                throw new DirectoryNotFoundException(srcPath);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Not async, so a missing source throws directly to the caller instead of returning a
        /// faulted task.
        /// </summary>
        public override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!Directory.Exists(_srcPath))
            {
                throw new DirectoryNotFoundException("Directory was not found in " + _srcPath);
            }
            if (!Directory.Exists(_destParentDirPath))
            {
                // Only the parent is created; the final directory is made by the move or copy.
                Directory.CreateDirectory(_destParentDirPath);
            }
            string destDir = Path.Combine(_destParentDirPath, _newDirNameInDestPath);
            // Directory.Move cannot cross volumes, so with cross-drive moves allowed a copy is
            // made first and the source removed only when the copy completed without fault or
            // cancellation; otherwise the copy's own task is passed on so its failure surfaces.
            if (_moveCrossDriveAllowed && !FileHelper.BelongToSameDrive(_srcPath, _destParentDirPath))
            {
                return FileHelper.CopyDirectoryAsync(new DirectoryInfo(_srcPath), new DirectoryInfo(destDir),_overwriteAllowed, _removeReadonly, cancellationToken)
                    .ContinueWith(_ => _.IsCompleted && !_.IsFaulted && !_.IsCanceled ? FileHelper.RemoveDirectoryAsync(_srcPath, _overwriteAllowed, _removeReadonly, cancellationToken) : _) // remove original directory on success
                    .Unwrap();
            }
            // Directory.Move fails when destDir already exists, which keeps the no-overwrite rule;
            // with overwrite the FileHelper move is used instead.
            if (!_overwriteAllowed)
            {
                Directory.Move(_srcPath, destDir);
            }
            else
            {
                return FileHelper.MoveDirectoryAsync(new DirectoryInfo(_srcPath), new DirectoryInfo(destDir), _overwriteAllowed, _removeReadonly, cancellationToken);
            }
            return Task.CompletedTask;
        }

        #endregion
    }
}
