using System;

namespace Dralevio.Common.FileSystem
{
	/// <summary>Which properties of a file are asked for (and set).</summary>
	[Flags]
	public enum e_FilePropertyMask
	{
		None = 0,
		FullPath = 0x1,
		GenericHashSha256 = 0x2,
		DateCreated = 0x4,
		DateLastModified = 0x8
	}

	/// <summary>Properties of a file; Mask tells which of them are set.</summary>
	[Serializable]
	public struct r_FileProperties
	{
		public r_FileProperties(e_FilePropertyMask ae_Mask) : this()
		{
			Mask = ae_Mask;
		}

		public e_FilePropertyMask Mask { get; private set; }
		public string FullPath { get; set; }
		/// <summary>The SHA-256 hash of the content, in hexadecimal.</summary>
		public string GenericHashSha256 { get; set; }
		public DateTime DateCreatedUtc { get; set; }
		public DateTime DateLastModifiedUtc { get; set; }
	}
}
