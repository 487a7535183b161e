// Stand-in for the host's screen capture (IScreenshotManager): it takes the picture of a display of
// this machine's X screen (Windows Forms' Screen and Graphics.CopyFromScreen under Mono; it needs
// a display, e.g. Xvfb) and saves it as a PNG file in the temporary folder, scaled to the size the
// properties give (a size of 0 keeps the display's).
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Dralevio.Common;
using Dralevio.Longinus.Client.Screenshot;
using Dralevio.Longinus.Common;

namespace ClientHost
{
	public sealed class ScreenshotManager : IScreenshotManager
	{
		public void SnapScreenshot(IEnvironmentDescription env, e_ScreenshotType type, e_ScreenshotQuality quality, int displayIdx, ScreenshotProperties prop1, ScreenshotProperties prop2,
			out string screenshotFileName1, out string screenshotFileName2, out int displayResolutionX, out int displayResolutionY)
		{
			using (Bitmap lk_Screen = Capture(displayIdx))
			{
				screenshotFileName1 = Save(lk_Screen, prop1);
				screenshotFileName2 = Save(lk_Screen, prop2);
				displayResolutionX = lk_Screen.Width;
				displayResolutionY = lk_Screen.Height;
			}
		}

		public void SnapScreenshot(IEnvironmentDescription env, e_ScreenshotType type, e_ScreenshotQuality quality, int displayIdx, ScreenshotProperties prop,
			out string screenshotFileName, out int displayResolutionX, out int displayResolutionY)
		{
			using (Bitmap lk_Screen = Capture(displayIdx))
			{
				screenshotFileName = Save(lk_Screen, prop);
				displayResolutionX = lk_Screen.Width;
				displayResolutionY = lk_Screen.Height;
			}
		}

		private static Bitmap Capture(int ai_DisplayIdx)
		{
			if (ai_DisplayIdx < 0 || ai_DisplayIdx >= Screen.AllScreens.Length)
				throw new MonitorNotFoundException();
			Rectangle lr_Bounds = Screen.AllScreens[ai_DisplayIdx].Bounds;
			var lk_Bitmap = new Bitmap(lr_Bounds.Width, lr_Bounds.Height);
			using (Graphics lk_Graphics = Graphics.FromImage(lk_Bitmap))
				lk_Graphics.CopyFromScreen(lr_Bounds.Location, Point.Empty, lr_Bounds.Size);
			return lk_Bitmap;
		}

		private static string Save(Bitmap ak_Screen, ScreenshotProperties ak_Properties)
		{
			int li_Width = ak_Properties?.Width > 0 ? ak_Properties.Width : ak_Screen.Width;
			int li_Height = ak_Properties?.Height > 0 ? ak_Properties.Height : ak_Screen.Height;
			string ls_File = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
			using (var lk_Scaled = new Bitmap(ak_Screen, li_Width, li_Height))
				lk_Scaled.Save(ls_File, ImageFormat.Png);
			return ls_File;
		}
	}
}
