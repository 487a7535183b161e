/*
 * File action that copies a source directory into a destination directory, under either a given
 * name or the source's own name. Name resolution happens in the constructor, so a source path with
 * no final directory name fails there, before any copying.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dralevio.Longinus.Client.Jobs
{
    public class CopyDirAction : FileActionBase
    {
        private readonly string m_NewDirNameInDestPath;
        private readonly bool m_Overwrite;
        private readonly bool m_RemoveReadOnly;
        private readonly string m_SrcPath;
        private readonly string m_DestPath;

        public CopyDirAction(bool overwrite, bool removeReadOnly, string srcPath, string destPath, string newDirNameInDestPath = null)
        {
            Microsoft.Requires.NotNullOrEmpty(srcPath, nameof(srcPath));
            Microsoft.Requires.NotNullOrEmpty(destPath, nameof(destPath));
            m_Overwrite = overwrite;
            m_RemoveReadOnly = removeReadOnly;
            m_SrcPath = srcPath;
            m_DestPath = destPath;
            // Trailing separators are trimmed so that the last segment is used. For example,
            // "C:\data\logs\" gives "logs", and ExecuteAsync then copies into "<destPath>\logs".
            m_NewDirNameInDestPath = newDirNameInDestPath ?? Path.GetFileName(srcPath.TrimEnd(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar));

            // A source such as "/" trims to an empty name, which leaves nothing to name the target
            // folder, so it is rejected here.
            if (string.IsNullOrEmpty(m_NewDirNameInDestPath))
                throw new DirectoryNotFoundException(srcPath);
        }

        public override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            var srcDirInfo = new DirectoryInfo(m_SrcPath);
            var destDirInfo = new DirectoryInfo(Path.Combine(m_DestPath, m_NewDirNameInDestPath));
            return FileHelper.CopyDirectoryAsync(srcDirInfo, destDirInfo, m_Overwrite, m_RemoveReadOnly, cancellationToken);
        }
    }
}
