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
    private readonly bool m_DeleteAfterCopy;

    public CopyDirContentsAction(bool allowReplacements, bool deleteAfterCopy, IEnumerable<Tuple<string, string>> link)
    {
        Requires.NotNull(link, nameof(link));

        m_AllowReplacements = allowReplacements;
        m_DeleteAfterCopy = deleteAfterCopy;
        m_FilesToCopy = link;
    }

    public override async Task ExecuteAsync(CancellationToken token)
    {
        foreach (var pair in m_FilesToCopy)
        {
            string currentFile = pair.Item1;
            string currentFileTarget = pair.Item2;

            string targetDirectory = Path.GetDirectoryName(currentFileTarget);
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            await FileHelper.CopyFileAsync(currentFile, currentFileTarget, m_AllowReplacements, m_DeleteAfterCopy, token);
            token.ThrowIfCancellationRequested();
        }
    }
}
