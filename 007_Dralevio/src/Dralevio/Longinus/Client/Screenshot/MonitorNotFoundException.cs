using System;

namespace Dralevio.Longinus.Client.Screenshot
{
    /// <summary>
    /// Thrown when the requested monitor could not be found.
    /// </summary>
    public class MonitorNotFoundException : Exception
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public MonitorNotFoundException() : base("Monitor not found") { }
    }

}
