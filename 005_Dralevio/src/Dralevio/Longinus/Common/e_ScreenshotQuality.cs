namespace Dralevio.Longinus.Common
{
	/// <summary>
	/// The image quality of a screenshot the screenshot manager takes. No member is named by the code yet.
	/// </summary>
	public enum e_ScreenshotQuality
	{
	}
}
