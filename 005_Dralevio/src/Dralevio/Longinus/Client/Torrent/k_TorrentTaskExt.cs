/*
 * Extension helpers that parse a task's TorrentBytes with MonoTorrent on every call and derive the
 * Base64 info hash, or whether any file path contains the platform directory separator. A null
 * task throws ArgumentNullException, including through IsRecursive.
 */
using MonoTorrent.Common;
using Dralevio.Longinus.Common.Torrent;
using System;
using System.Linq;

namespace Dralevio.Longinus.Client.Torrent
{
  public static class k_TorrentTaskExt
  {
    public static MonoTorrent.Common.Torrent GetTorrent(this k_TorrentTask ak_Task)
    {
      return ak_Task == null
        ? throw new ArgumentNullException("ak_Task")
        : MonoTorrent.Common.Torrent.Load(ak_Task.TorrentBytes);
    }

    public static string GetTorrentInfoHash64(this k_TorrentTask ak_Task)
    {
      return ak_Task == null
        ? throw new ArgumentNullException("ak_Task")
        : Convert.ToBase64String(ak_Task.GetTorrent().InfoHash.ToArray());
    }

    public static bool IsRecursive(this k_TorrentTask task)
    {
      return task.GetTorrent().Files.Any(_ => _.Path.Contains(System.IO.Path.DirectorySeparatorChar));
    }
  }
}
