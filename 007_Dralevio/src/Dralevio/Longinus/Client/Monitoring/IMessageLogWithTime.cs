/*
 * Extends IMessageLog with a Write overload that takes the message's UTC creation time explicitly,
 * along with type, level, facility, text and parameters.
 */
using System;
using System.Collections.Generic;
using Dralevio.Common.LogMessages;

namespace Dralevio.Longinus.Client
{
    public interface IMessageLogWithTime : IMessageLog
    {
        void Write( DateTime ar_CreatedUtc, short aw_Type, e_LogLevel ae_Level, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters );
    }

}
