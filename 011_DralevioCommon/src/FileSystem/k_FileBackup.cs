using System.IO;

namespace Dralevio.Common.FileSystem
{
	/// <summary>
	/// Writes a file and keeps its former contents as numbered backups beside it (NAME.1 the
	/// newest, up to the count given).
	/// </summary>
	public sealed class k_FileBackup
	{
		private readonly string ms_FullName;
		private readonly int mi_Count;

		public k_FileBackup(string as_FullName, int ai_Count)
		{
			ms_FullName = as_FullName;
			mi_Count = ai_Count;
		}

		/// <summary>Moves the file to NAME.1 (NAME.1 to NAME.2, …, dropping the oldest), then writes the content.</summary>
		public void Write(byte[] ak_Content)
		{
			File.Delete(ms_FullName + "." + mi_Count);
			for (int li_Index = mi_Count - 1; li_Index >= 1; li_Index--)
			{
				if (File.Exists(ms_FullName + "." + li_Index))
					File.Move(ms_FullName + "." + li_Index, ms_FullName + "." + (li_Index + 1));
			}
			if (File.Exists(ms_FullName))
				File.Move(ms_FullName, ms_FullName + ".1");
			File.WriteAllBytes(ms_FullName, ak_Content);
		}
	}
}
