using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dralevio.Common.LogMessages;
using Dralevio.Longinus.Client.Service;

namespace SiteRemoteDll.ServiceClient
{
    /// <summary>
    /// Writes the host's log messages to the local client's message log. The host's level numbers
    /// are the client's (e_LogLevel), those above Error written as Error. A write that fails is
    /// traced and its channel dropped, so the next write opens a new one.
    /// </summary>
    class k_MessageLogServiceClient : k_ServiceClientBase<IMessageLogService>
    {
        public void Write(short aw_Level, short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters)
        {
            if (!EnsureValid())
            {
                return;
            }
            try
            {
                Face.Write(aw_Type, (e_LogLevel)Math.Min(aw_Level, (short)e_LogLevel.Error), as_Facility, as_Text, ak_Parameters);
            }
            catch (Exception e)
            {
                Dispose();
                Trace.TraceError("{0:dd.MM.yy HH:mm:ss} Could not write log message: {1}", DateTime.Now, e.Message);
            }
        }
    }
}
