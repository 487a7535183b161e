namespace Dralevio.Longinus.Common
{
	/// <summary>
	/// The kind of a screenshot the screenshot manager takes. No member is named by the code yet.
	/// </summary>
	public enum e_ScreenshotType
	{
	}
}
