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
  private readonly bool _rebuildIndex;
  private readonly IEnumerable<string> _storageRootDirectories;
  /// <summary>
  /// Initializes a new instance of the <see cref="FileDeletionJob"/> class.
  /// </summary>
  public FileDeletionJob(bool rebuildIndex, IEnumerable<string> c_StorageRootDirectories)
  {
    Requires.NotNull(c_StorageRootDirectories);
    _rebuildIndex = rebuildIndex;
    _storageRootDirectories = c_StorageRootDirectories;
  }

  /// <summary>
  /// Deletes the files and directories asynchronously.
  /// </summary>
  public override async Task ExecuteAsync(CancellationToken cancellationToken)
  {
    foreach (string path in _storageRootDirectories)
    {
      cancellationToken.ThrowIfCancellationRequested();

      if (File.Exists(path))
      {
        FileHelper.RemoveFile(path, _rebuildIndex);
      }
      else if (Directory.Exists(path))
      {
        await FileHelper.RemoveDirectoryAsync(path, true, _rebuildIndex, cancellationToken).ConfigureAwait(false);
      }
    }
  }
}
