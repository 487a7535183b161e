/*
 * Reads the properties asked for of a local file. k_LocalFileSystem passes only the mask to
 * k_LocalFilePropertyProvider. The provider fills just the flagged properties and opens the file
 * through FileOpener only when the hash is requested.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Dralevio.Common.FileSystem
{
	/// <summary>Opens files of the local file system for reading, while others may still write them.</summary>
	public class FileOpener
	{
		/// <summary>
		/// The share flags let the file be opened while another handle holds it open for writing or
		/// deleting; without them, that open would fail.
		/// </summary>
		public Stream OpenRead(string as_Path) => new FileStream(as_Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
	}

	/// <summary>Reads the properties of local files.</summary>
	public class k_LocalFilePropertyProvider
	{
		private readonly FileOpener mk_Opener;

		public k_LocalFilePropertyProvider(FileOpener ak_Opener)
		{
			mk_Opener = ak_Opener;
		}

		public r_FileProperties GetProperties(string as_Path, e_FilePropertyMask ae_Mask)
		{
			var lk_Info = new FileInfo(as_Path);
			// A missing file throws even when the mask is None, so existence is checked for every
			// request.
			if (!lk_Info.Exists)
				throw new FileNotFoundException("No such file", as_Path);
			var lr_Properties = new r_FileProperties(ae_Mask);
			if (ae_Mask.HasFlag(e_FilePropertyMask.FullPath))
				lr_Properties.FullPath = lk_Info.FullName;
			if (ae_Mask.HasFlag(e_FilePropertyMask.DateCreated))
				lr_Properties.DateCreatedUtc = lk_Info.CreationTimeUtc;
			if (ae_Mask.HasFlag(e_FilePropertyMask.DateLastModified))
				lr_Properties.DateLastModifiedUtc = lk_Info.LastWriteTimeUtc;
			// The whole content is hashed through the stream. BitConverter gives "AB-01" for the
			// bytes 0xAB, 0x01, and removing the dashes leaves uppercase "AB01".
			if (ae_Mask.HasFlag(e_FilePropertyMask.GenericHashSha256))
			{
				using (Stream lk_Stream = mk_Opener.OpenRead(as_Path))
				using (SHA256 lk_Sha = SHA256.Create())
					lr_Properties.GenericHashSha256 = BitConverter.ToString(lk_Sha.ComputeHash(lk_Stream)).Replace("-", string.Empty);
			}
			return lr_Properties;
		}
	}

	/// <summary>The local file system: the properties asked for of a file.</summary>
	public class k_LocalFileSystem
	{
		private readonly k_LocalFilePropertyProvider mk_PropertyProvider;

		public k_LocalFileSystem(k_LocalFilePropertyProvider ak_PropertyProvider)
		{
			mk_PropertyProvider = ak_PropertyProvider;
		}

		/// <summary>
		/// Only the mask of ar_Asked is used; any values it already holds are ignored, and a new
		/// struct is returned.
		/// </summary>
		public r_FileProperties Get(string as_Path, r_FileProperties ar_Asked) => mk_PropertyProvider.GetProperties(as_Path, ar_Asked.Mask);
	}
}
