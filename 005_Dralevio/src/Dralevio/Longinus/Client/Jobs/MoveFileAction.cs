/*
 * Moves one file from a source path to a destination path when executed, handing the transfer
 * itself to FileHelper.MoveOrCopyFileAsync. The constructor only checks and stores the options and
 * paths. ExecuteAsync first rejects a destination that is an existing directory, then makes sure
 * the destination's parent folder exists, and only then starts the transfer.
 */
using Microsoft;

using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dralevio.Longinus.Client.Jobs;

public class MoveFileAction : FileActionBase
{
    private readonly bool _moveCrossDriveAllowed;

    private readonly bool _overwrite;

    private readonly bool _removeReadOnly;

    private readonly string _srcFilePath;

    private readonly string _destFilePath;

    public MoveFileAction(bool overwrite, bool removeReadOnly, bool moveCrossDriveAllowed,
        string srcFilePath, string destFilePath)
    {
        Requires.NotNullOrEmpty(srcFilePath, nameof(srcFilePath));
        Requires.NotNullOrEmpty(destFilePath, nameof(destFilePath));

        _overwrite = overwrite;
        _removeReadOnly = removeReadOnly;
        _moveCrossDriveAllowed = moveCrossDriveAllowed;
        _srcFilePath = srcFilePath;
        _destFilePath = destFilePath;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // A destination path that already names a folder is refused before any folder is created
        // or any data is moved.
        if (Directory.Exists(_destFilePath))
        {
            throw new IOException("Destination path is directory");
        }
        
        string? destDirectory = Path.GetDirectoryName(_destFilePath);
        if (!Directory.Exists(destDirectory)) Directory.CreateDirectory(destDirectory!);
        
        await FileHelper.MoveOrCopyFileAsync(_srcFilePath, _destFilePath, moveCrossDriveAllowed: _moveCrossDriveAllowed,
            overwrite: _overwrite, removeReadOnly: _removeReadOnly, cancellationToken: cancellationToken);
    }
}
