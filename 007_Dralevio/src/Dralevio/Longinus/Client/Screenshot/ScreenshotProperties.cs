namespace Dralevio.Longinus.Client.Screenshot
{
	public class ScreenshotProperties
	{
		/// <summary>
		/// Gets/sets the width of the screenshot.
		/// </summary>
		public int Width { get; set; }

		/// <summary>
		/// Gets/sets the height of the screenshot.
		/// </summary>
		public int Height { get; set; }
	}
}
