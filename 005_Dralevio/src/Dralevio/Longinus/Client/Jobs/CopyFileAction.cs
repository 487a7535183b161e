/*
 * File action that copies a single file to an exact destination path. It creates the destination's
 * parent directory when needed. If the copy is cancelled, it deletes the destination file.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dralevio.Longinus.Client.Jobs
{
    public class CopyFileAction : FileActionBase
    {
        private readonly string m_DestFilePath;
        private readonly bool m_Overwrite;
        private readonly bool m_RemoveReadOnly;
        private readonly string m_SrcFilePath;

        public CopyFileAction(bool overwrite, bool removeReadOnly, string srcFilePath, string destFilePath)
        {
            Microsoft.Requires.NotNullOrEmpty(srcFilePath, nameof(srcFilePath));
            Microsoft.Requires.NotNullOrEmpty(destFilePath, nameof(destFilePath));
            m_Overwrite = overwrite;
            m_RemoveReadOnly = removeReadOnly;
            m_SrcFilePath = srcFilePath;
            m_DestFilePath = destFilePath;
        }

        public override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // This rejects a destination path that names an existing directory, rather than
            // copying into that directory.
            if (Directory.Exists(m_DestFilePath))
                throw new IOException("destination exists and is a directory!");

            var destDir = Path.GetDirectoryName(m_DestFilePath);
            if (!Directory.Exists(destDir))
                Directory.CreateDirectory(destDir);

            try
            {
                // The continuation resumes on the captured context.
                await FileHelper.CopyFileAsync(m_SrcFilePath, m_DestFilePath, m_Overwrite, m_RemoveReadOnly, cancellationToken).ConfigureAwait(true);
            }
            catch (TaskCanceledException)
            {
                FileHelper.RemoveFile(m_DestFilePath, false);
                throw;
            }
        }
    }
}
