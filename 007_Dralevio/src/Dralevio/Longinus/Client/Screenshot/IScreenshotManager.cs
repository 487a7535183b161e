/*
 * Contract for capturing one display's screenshot in one or two sizes. File names and the display
 * resolution come back through out parameters.
 */
using Dralevio.Common;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Screenshot
{
	public interface IScreenshotManager
	{
		/// <summary>
		/// Two-size variant: one file name per properties set.
		/// </summary>
		void SnapScreenshot(IEnvironmentDescription env, e_ScreenshotType type, e_ScreenshotQuality quality, int displayIdx, ScreenshotProperties prop1, ScreenshotProperties prop2, out string screenshotFileName1, out string screenshotFileName2, out int displayResolutionX, out int displayResolutionY);
		void SnapScreenshot(IEnvironmentDescription env, e_ScreenshotType type, e_ScreenshotQuality quality, int displayIdx, ScreenshotProperties prop, out string screenshotFileName, out int displayResolutionX, out int displayResolutionY);
	}
}
