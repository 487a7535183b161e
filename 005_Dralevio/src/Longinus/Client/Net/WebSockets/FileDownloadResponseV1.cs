namespace Longinus.Client.Net.WebSockets
{
	/// <summary>What a file download from the server gave: the local file it was written to.</summary>
	public sealed class FileDownloadResponseV1
	{
		public string DownloadedFileName { get; internal set; }
	}
}
