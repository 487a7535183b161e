using System;

namespace SiteKiosk.Remote.Primitives
{
	/// <summary>The kiosk browser navigated; its log messages of that type name this class as their facility.</summary>
	public class NavigatedEventArgs : EventArgs
	{
	}
}
