namespace Dralevio.Longinus.Client
{
	/// <summary>Names of the WMI jobs the server sends.</summary>
	public static class CJobNames
	{
		public const string CheckWMIStatus = "CheckWMIStatus";
		public const string CheckWMIStatusX = "CheckWMIStatusX";
	}
}
