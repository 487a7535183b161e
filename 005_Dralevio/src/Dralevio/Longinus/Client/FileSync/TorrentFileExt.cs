/*
 * Extension methods that check a local file against the MD5 stored with a torrent file entry.
 * CheckMd5 returns false without reading the file when the lengths differ or no MD5 is stored.
 * Files up to 1 MiB are hashed in one call. Larger files are hashed in 1 MiB chunks, with a
 * cancellation check before each read, so a long hash can be aborted. The digest is then turned
 * into an uppercase hex string and compared as UTF-8 bytes with the stored MD5.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MonoTorrent.Common;

using Dralevio.Longinus.Common.Torrent;

namespace Dralevio.Longinus.Client.FileSync
{
    public static class TorrentFileExt
    {
        public static bool CheckMd5(this TorrentFile torrentFile, FileInfo fileInfo, CancellationToken abortHandle)
        {
            if (torrentFile.Length != fileInfo.Length || torrentFile.MD5 == null)
                return false;

            var md5 = MD5.Create();
            var stringBuilder = new StringBuilder();
            using (var fileStream = fileInfo.OpenRead())
            {
                if (fileInfo.Length <= 1 * 1024 * 1024)
                {
                    md5.ComputeHash(fileStream);
                }
                else
                {
                    var buffer = new byte[1 * 1024 * 1024];
                    long readFromFile = 0;
                    int read;
                    // The loop passes every chunk but the one that reaches the file length to
                    // TransformBlock. For a 3 MiB file, two chunks are transformed, and the third
                    // read brings readFromFile to 3 MiB and breaks out.
                    while (true)
                    {
                        abortHandle.ThrowIfCancellationRequested();

                        read = fileStream.Read(buffer, 0, buffer.Length);
                        readFromFile += read;
                        if (readFromFile >= fileInfo.Length)
                            break;

                        md5.TransformBlock(buffer, 0, read, buffer, 0);
                    }

                    // This hashes the chunk held back by the loop, along with any bytes still
                    // pending, which completes md5.Hash.
                    md5.TransformFinalBlock(buffer, 0, read);
                }
            }

            foreach (var b in md5.Hash)
                stringBuilder.Append(b.ToString("X2"));

            // The stored MD5 is expected to hold the ASCII text of the uppercase hex digest, 32
            // bytes, not the 16 raw hash bytes.
            return torrentFile.MD5.SequenceEqual(Encoding.UTF8.GetBytes(stringBuilder.ToString()));
        }

        public static bool HasMd5(this TorrentFile file)
        {
            return file.MD5 != null;
        }
    }
}
