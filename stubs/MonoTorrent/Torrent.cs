// Stand-in for the torrent library MonoTorrent (its older API, namespace MonoTorrent.Common), which
// no registry here serves: the part the torrent manager calls, reading a .torrent file (BitTorrent
// metainfo, bencoded): the name, the files with their paths and lengths (and MD5 sums where the
// file gives them), and the info hash, the SHA-1 of the bencoded info dictionary as it stands in
// the file. TorrentState names the states a torrent engine reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MonoTorrent.Common
{
	public enum TorrentState
	{
		Stopped,
		Downloading,
		Seeding,
		Hashing,
		Error
	}

	public sealed class InfoHash
	{
		private readonly byte[] mk_Hash;

		public InfoHash(byte[] ak_Hash)
		{
			mk_Hash = ak_Hash;
		}

		public byte[] ToArray() => (byte[])mk_Hash.Clone();
	}

	public sealed class TorrentFile
	{
		/// <summary>The path below the torrent's folder, its parts joined by the system's separator.</summary>
		public string Path { get; internal set; }

		public long Length { get; internal set; }

		/// <summary>The file's md5sum as the metainfo gives it (the bytes of its hex text), or null.</summary>
		public byte[] MD5 { get; internal set; }
	}

	public sealed class Torrent
	{
		public string Name { get; private set; }

		public TorrentFile[] Files { get; private set; }

		public InfoHash InfoHash { get; private set; }

		/// <summary>Reads the metainfo; FormatException if it is not bencoded metainfo.</summary>
		public static Torrent Load(byte[] ak_Bytes)
		{
			if (ak_Bytes == null)
				throw new ArgumentNullException(nameof(ak_Bytes));
			var lk_Reader = new BencodeReader(ak_Bytes);
			var lk_Root = lk_Reader.Read() as Dictionary<string, object>;
			if (lk_Root == null || !(lk_Root.TryGetValue("info", out object lk_Value) && lk_Value is Dictionary<string, object> lk_Info))
				throw new FormatException("The metainfo has no info dictionary.");
			string ls_Name = Text(lk_Info, "name") ?? throw new FormatException("The metainfo names no torrent.");
			TorrentFile[] lk_Files = lk_Info.TryGetValue("files", out object lk_List)
				? ((List<object>)lk_List).Cast<Dictionary<string, object>>().Select(f => File(f, string.Join(System.IO.Path.DirectorySeparatorChar.ToString(),
					((List<object>)f["path"]).Select(p => Encoding.UTF8.GetString((byte[])p))))).ToArray()
				: new[] { File(lk_Info, ls_Name) };
			using (SHA1 lk_Sha1 = SHA1.Create())
				return new Torrent { Name = ls_Name, Files = lk_Files, InfoHash = new InfoHash(lk_Sha1.ComputeHash(ak_Bytes, lk_Reader.InfoStart, lk_Reader.InfoEnd - lk_Reader.InfoStart)) };
		}

		private static TorrentFile File(Dictionary<string, object> ak_File, string as_Path)
		{
			if (!(ak_File.TryGetValue("length", out object lk_Length) && lk_Length is long ll_Length))
				throw new FormatException("The metainfo gives no length of " + as_Path + ".");
			return new TorrentFile { Path = as_Path, Length = ll_Length, MD5 = ak_File.TryGetValue("md5sum", out object lk_Md5) ? (byte[])lk_Md5 : null };
		}

		private static string Text(Dictionary<string, object> ak_Dictionary, string as_Key) =>
			ak_Dictionary.TryGetValue(as_Key, out object lk_Value) && lk_Value is byte[] lk_Bytes ? Encoding.UTF8.GetString(lk_Bytes) : null;

		/// <summary>Bencode: integers (long), byte strings (byte[]), lists and dictionaries (keys as UTF-8 text); it notes where the top dictionary's info value lies.</summary>
		private sealed class BencodeReader
		{
			private readonly byte[] mk_Bytes;
			private int mi_Position;

			public BencodeReader(byte[] ak_Bytes)
			{
				mk_Bytes = ak_Bytes;
			}

			public int InfoStart { get; private set; }

			public int InfoEnd { get; private set; }

			public object Read(int ai_Depth = 0)
			{
				switch (Peek())
				{
					case (byte)'i':
						mi_Position++;
						return long.Parse(Until((byte)'e'));
					case (byte)'l':
						mi_Position++;
						var lk_List = new List<object>();
						while (Peek() != (byte)'e')
							lk_List.Add(Read(ai_Depth + 1));
						mi_Position++;
						return lk_List;
					case (byte)'d':
						mi_Position++;
						var lk_Dictionary = new Dictionary<string, object>();
						while (Peek() != (byte)'e')
						{
							string ls_Key = Encoding.UTF8.GetString(ReadBytes());
							int li_Start = mi_Position;
							lk_Dictionary[ls_Key] = Read(ai_Depth + 1);
							if (ai_Depth == 0 && ls_Key == "info")
							{
								InfoStart = li_Start;
								InfoEnd = mi_Position;
							}
						}
						mi_Position++;
						return lk_Dictionary;
					default:
						return ReadBytes();
				}
			}

			private byte[] ReadBytes()
			{
				if (!int.TryParse(Until((byte)':'), out int li_Length) || li_Length < 0 || mi_Position + li_Length > mk_Bytes.Length)
					throw new FormatException("Not bencoded: a string's length is wrong at " + mi_Position + ".");
				var lk_Bytes = new byte[li_Length];
				Array.Copy(mk_Bytes, mi_Position, lk_Bytes, 0, li_Length);
				mi_Position += li_Length;
				return lk_Bytes;
			}

			private string Until(byte ab_End)
			{
				int li_End = Array.IndexOf(mk_Bytes, ab_End, mi_Position);
				if (li_End < 0)
					throw new FormatException("Not bencoded: '" + (char)ab_End + "' missing after " + mi_Position + ".");
				string ls_Text = Encoding.ASCII.GetString(mk_Bytes, mi_Position, li_End - mi_Position);
				mi_Position = li_End + 1;
				return ls_Text;
			}

			private byte Peek()
			{
				if (mi_Position >= mk_Bytes.Length)
					throw new FormatException("Not bencoded: it ends too early.");
				return mk_Bytes[mi_Position];
			}
		}
	}
}
