using System.Text.Json;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Serialization;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Jobs;

/// <summary>
/// Deletes a set of files and directories.
/// </summary>
internal sealed class FileDeletionJob : FileActionBase
{
  private readonly bool _removeReadOnly;
  private readonly IEnumerable<string> _paths;
  /// <summary>
  /// Initializes a new instance of the <see cref="FileDeletionJob"/> class.
  /// </summary>
  public FileDeletionJob(bool removeReadOnly, IEnumerable<string> paths)
  {
    Requires.NotNull(paths);
    _removeReadOnly = removeReadOnly;
    _paths = paths;
  }

  /// <summary>
  /// Deletes the files and directories asynchronously.
  /// </summary>
  public override async Task ExecuteAsync(CancellationToken cancellationToken)
  {
    foreach (string path in _paths)
    {
      cancellationToken.ThrowIfCancellationRequested();

      if (File.Exists(path))
      {
        FileHelper.RemoveFile(path, _removeReadOnly);
      }
      else if (Directory.Exists(path))
      {
        await FileHelper.RemoveDirectoryAsync(path, true, _removeReadOnly, cancellationToken).ConfigureAwait(false);
      }
    }
  }
}
