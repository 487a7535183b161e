using Microsoft;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Jobs;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Creates directory if not exists.
/// </summary>
internal sealed class DirectoryEnsureAction : FileActionBase
{
  /// <summary>
  /// Initializes instance of the <see cref="DirectoryEnsureAction"/> class.
  /// </summary>
  /// <param name="removeFileBeforeCreateDir">If true, parent file is removed when exists.</param>
  /// <param name="removeReadOnly">If true, a read-only file is removed too.</param>
  /// <param name="dirName">Name of the directory to be created.</param>
  public DirectoryEnsureAction(bool removeFileBeforeCreateDir, bool removeReadOnly, string dirName)
  {
    Requires.NotNullOrEmpty(dirName, nameof(dirName));
    _removeFileBeforeDirCreate = removeFileBeforeCreateDir;
    _removeReadOnly = removeReadOnly;
    _dirName = dirName;
  }

  private readonly string _dirName;
  private readonly bool _removeFileBeforeDirCreate;
  private readonly bool _removeReadOnly;

  /// <inheritdoc/>
  public override Task ExecuteAsync(CancellationToken cancellationToken)
  {
    if (!Directory.Exists(_dirName))
    {
      string parentFile = _dirName.TrimEnd('\\', '/');
      if (_removeFileBeforeDirCreate && File.Exists(parentFile))
      {
        FileHelper.RemoveFile(parentFile, _removeReadOnly);
      }

      _ = Directory.CreateDirectory(_dirName);
    }
    return Task.CompletedTask;
  }
}
