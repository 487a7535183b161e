/*
 * Copies each (source, target) pair in the order given, first creating the target's folder, and
 * stops with OperationCanceledException once cancellation is seen after a file.
 */
using Microsoft;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Jobs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal sealed class CopyDirContentsAction : FileActionBase
{
    private readonly IEnumerable<Tuple<string, string>> m_FilesToCopy;
    private readonly bool m_AllowReplacements;
    private readonly bool m_RemoveReadOnly;

    public CopyDirContentsAction(bool allowReplacements, bool removeReadOnly, IEnumerable<Tuple<string, string>> filesToCopy)
    {
        Requires.NotNull(filesToCopy, nameof(filesToCopy));

        m_AllowReplacements = allowReplacements;
        m_RemoveReadOnly = removeReadOnly;
        m_FilesToCopy = filesToCopy;
    }

    public override async Task ExecuteAsync(CancellationToken token)
    {
        // The sequence is enumerated again on every call, so a lazy query is evaluated at
        // execution time.
        foreach (var pair in m_FilesToCopy)
        {
            string currentFile = pair.Item1;
            string currentFileTarget = pair.Item2;

            string targetDirectory = Path.GetDirectoryName(currentFileTarget);
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            await FileHelper.CopyFileAsync(currentFile, currentFileTarget, m_AllowReplacements, m_RemoveReadOnly, token);
            // Files copied before the cancellation stay in place, and later pairs are not started.
            token.ThrowIfCancellationRequested();
        }
    }
}
