namespace Dralevio.Longinus.Common
{
	/// <summary>Names of client jobs the server sends.</summary>
	public static class ClientJobName
	{
		public const string FileAction = "FileAction";
		public const string MaintenanceScreen = "MaintenanceScreen";
	}

	/// <summary>Names of client jobs the server sends.</summary>
	public static class ClientJobNames
	{
		public const string k_WindowsCmd = "WindowsCmd";
		public const string k_WMI = "WMI";
	}

	/// <summary>Names of client jobs the server sends.</summary>
	public static class k_JobNames
	{
		public const string Script = "Script";
		public const string UrlDownload = "UrlDownload";
	}

	/// <summary>Arguments of the file action and maintenance screen jobs.</summary>
	public static class ClientJobArgumentName
	{
		public const string FileAction = "action";
		public const string SrcPath = "source_path";
		public const string DestPath = "destination_path";
		public const string Newname = "newname";
		public const string Overwrite = "overwrite";
		public const string AllowReadonly = "allow_readonly";
		public const string MoveCrossDrive = "move_cross_drive";
		public const string ExpandVars = "expand_vars";
		public const string MaintenanceScreenActivation = "activation";
	}

	/// <summary>Arguments of jobs, also those handed to the job pool.</summary>
	public static class k_JobMethodArgumentNames
	{
		public const string ScriptLanguage = "ScriptLanguage";
		public const string Script = "Script";
		public const string TimeoutSeconds = "TimeoutSeconds";
		public const string ExecuteElevated = "ExecuteElevated";
		public const string UrlBase = "UrlBase";
		public const string Destination = "Destination";
		public const string FileList = "FileList";
		public const string ClearDestination = "ClearDestination";
		public const string OverwriteExisting = "OverwriteExisting";
	}

	/// <summary>Methods of the jobs handed to the job pool (lower case, as the kiosk's methods).</summary>
	public static class k_JobMethodNames
	{
		public const string Script = "script";
	}

	/// <summary>Arguments a job keeps for itself.</summary>
	public static class k_ArgumentNames
	{
		public const string JobId = "JobId";
	}
}
