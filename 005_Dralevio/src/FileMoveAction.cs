using Microsoft;
using Dralevio.Longinus.Client.Jobs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using static Dralevio.Longinus.Client.FileHelper;

/// <summary>
/// Action that moves or copies files.
/// </summary>
internal sealed class FileMoveAction : FileActionBase
{
  /// <summary>
  /// Initializes instance of the <see cref="FileMoveAction"/> class.
  /// </summary>
  /// <param name="overwrite">if true, files are overwritten.</param>
  /// <param name="removeReadOnly">if true, read-only files are removed too.</param>
  /// <param name="moveCrossDriveAllowed">if true, a file on another drive is copied and its source removed.</param>
  /// <param name="fileNames">List of file names to be moved. Tuple Item1 = source path, Item2 = target path.</param>
  public FileMoveAction(bool overwrite, bool removeReadOnly, bool moveCrossDriveAllowed, IEnumerable<Tuple<string, string>> fileNames)
  {
    Requires.NotNull(fileNames, nameof(fileNames));

    _overwrite = overwrite;
    _removeReadOnly = removeReadOnly;
    _moveCrossDriveAllowed = moveCrossDriveAllowed;
    _fileNames  = fileNames;
  }

  private readonly IEnumerable<Tuple<string, string>> _fileNames;
  private readonly bool _moveCrossDriveAllowed;
  private readonly bool _overwrite;
  private readonly bool _removeReadOnly;

  /// <inheritdoc />
  public override Task ExecuteAsync(CancellationToken cancellationToken)
  {
    return Task.Run(async () =>
    {
      foreach (Tuple<string, string> item in _fileNames)
      {
        string? targetFile = item.Item2;
        string? targetDir = Path.GetDirectoryName(targetFile);

        if (!Directory.Exists(targetDir))
        {
          Directory.CreateDirectory(targetDir);
        }

        await MoveOrCopyFileAsync(item.Item1, targetFile, _moveCrossDriveAllowed, _overwrite, _removeReadOnly, cancellationToken)
          .ConfigureAwait(false);
        cancellationToken.ThrowIfCancellationRequested();
      }
    }, cancellationToken);
  }
}
