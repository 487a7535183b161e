namespace Dralevio.Longinus.Common
{
	/// <summary>
	/// What a directory listing tells: Info the entries of the folder, Details also the size and
	/// number of files below each subfolder, JustOne the folder alone with those totals.
	/// </summary>
	public enum e_DirectoryInfoDetails
	{
		Info,
		Details,
		JustOne
	}
}
