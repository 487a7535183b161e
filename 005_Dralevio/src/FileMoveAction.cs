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
  /// <param name="removeEmptyDir">if true, empty directories are removed.</param>
  /// <param name="overwrite">if tru, files are overwritten.</param>
  /// <param name="recursive">if true, directory is recursively copied/moved.</param>
  /// <param name="fileNames">List of file names to be moved. Tuple Item1 = source path, Item2 = target path.</param>
  public FileMoveAction(bool removeEmptyDir, bool overwrite, bool recursive, IEnumerable<Tuple<string, string>> fileNames)
  {
    Requires.NotNull(fileNames, nameof(fileNames));

    _removeEmptyDir = removeEmptyDir;
    _overwrite = overwrite;
    _recursive = recursive;
    _fileNames  = fileNames;
  }

  private readonly IEnumerable<Tuple<string, string>> _fileNames;
  private readonly bool _recursive;
  private readonly bool _removeEmptyDir;
  private readonly bool _overwrite;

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

        await MoveOrCopyFileAsync(item.Item1, targetFile, _recursive, _removeEmptyDir, _overwrite, cancellationToken)
          .ConfigureAwait(false);
        cancellationToken.ThrowIfCancellationRequested();
      }
    }, cancellationToken);
  }
}
