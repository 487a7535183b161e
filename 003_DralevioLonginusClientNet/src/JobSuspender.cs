/*
 * Stores a UTC deadline and reports whether it is still in the future; until Suspend is called the
 * deadline is DateTime.MinValue, so nothing is suspended.
 */
using System;

namespace Dralevio.Longinus.Client.Net
{
    public class JobSuspender : ISuspendNextJob
    {
        private DateTime suspendTill;

        public void Suspend(TimeSpan suspendInterval)
        {
            this.suspendTill = DateTime.UtcNow + suspendInterval;
        }

        public bool IsNextJobSuspended
        {
            get
            {
                return DateTime.UtcNow < this.suspendTill;
            }
        }
    }
}
