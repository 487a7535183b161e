/*
 * Adapts one HttpListenerContext to ASP.NET's HttpWorkerRequest, so that HttpRuntime reads the
 * request and writes the response through these overrides. Each instance serves a single request.
 * The constructor copies the application's paths from the listener and may rewrite the request
 * address. Status and headers go straight onto the HttpListenerResponse, body bytes are written to
 * its output stream, and CloseConnection sends the response and drops the references. Path mapping
 * joins the physical folder with the part of the path after the virtual directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Web;
using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using Microsoft.Win32.SafeHandles;

namespace Dralevio.WebExpress.Core
{
    public class k_WebWorkerRequest : HttpWorkerRequest, IDisposable
    {
        private string ms_RelVirtualDir;
        private string ms_PhysicalDir;
        private string ms_DefaultUrl;
        /// <summary>
        /// Computed once for the type: this machine's DNS addresses plus both loopbacks, used to
        /// decide whether a request came in on a local address.
        /// </summary>
        private static readonly List<IPAddress> mk_HostAddresses = GetAllHostAddresses();
        private HttpListenerRequest mk_Request;
        /// <summary>
        /// Starts as the request's own URL and may be replaced by the default-url address; every
        /// path, query and host accessor below reads this field, not the original URL.
        /// </summary>
        private Uri mk_RequestUri;
        private HttpListenerResponse mk_Response;
        private string[][] mk_UnknownRequestHeaders;

        private static List<IPAddress> GetAllHostAddresses()
        {
            IPAddress[] k_HostAddresses = Dns.GetHostAddresses(Dns.GetHostName());
            var k_Result = new List<IPAddress>(k_HostAddresses.Length + 2);
            foreach (IPAddress k_Address in k_HostAddresses)
                k_Result.Add(k_Address);
            k_Result.Add(IPAddress.Loopback);
            k_Result.Add(IPAddress.IPv6Loopback);
            return k_Result;
        }

        public k_WebWorkerRequest(k_WebApplicationListener ak_WebListener, HttpListenerContext ak_Context)
        {
            if (ak_WebListener == null)
                throw new ArgumentNullException("ak_WebListener");
            if (ak_Context == null)
                throw new ArgumentNullException("ak_Context");
            ms_RelVirtualDir = ak_WebListener.ms_RelVirtualDir;
            ms_PhysicalDir = ak_WebListener.ms_PhysicalDir;
            ms_DefaultUrl = ak_WebListener.ms_DefaultUrl;
            mk_Request = ak_Context.Request;
            mk_RequestUri = mk_Request.Url;
            mk_Response = ak_Context.Response;

            if (ms_RelVirtualDir.StartsWith(mk_RequestUri.LocalPath) && mk_HostAddresses.Contains(mk_Request.LocalEndPoint.Address))
                // Redirect to default url
                mk_RequestUri = new Uri(mk_RequestUri, ms_DefaultUrl);
        }

        /// <summary>
        /// Checks that the range lies within the file, then copies it in chunks of at most 64 KiB,
        /// writing and flushing each one; a length of 150000 goes out as 65536, 65536 and 18928
        /// bytes.
        /// </summary>
        private void SendResponseFromFile(FileStream ak_FileStream, long al_Offset, long al_Length)
        {
            if (al_Offset < 0 || al_Offset + al_Length > ak_FileStream.Length)
                throw new ArgumentOutOfRangeException("Stream offset is beyond the end of file");

            if (al_Offset != 0)
                ak_FileStream.Seek(al_Offset, SeekOrigin.Begin);

            var k_Buffer = new byte[Math.Min(al_Length, 64*1024)];

            while (al_Length > 0)
            {
                int i_Read = ak_FileStream.Read(k_Buffer, 0, (int)Math.Min(k_Buffer.Length, al_Length));
                if (i_Read != 0)
                {
                    SendResponseFromMemory(k_Buffer, i_Read);
                    al_Length -= i_Read;
                    FlushResponse(al_Length == 0);
                }
            }
        }

        public override void EndOfRequest()
        {
            CloseConnection();
        }

        public override void FlushResponse(bool ab_FinalFlush)
        {
            mk_Response.OutputStream.Flush();
        }

        public override string GetHttpVerbName()
        {
            return mk_Request.HttpMethod;
        }

        /// <summary>
        /// Builds the text from the request's protocol version, such as "HTTP/1.1".
        /// </summary>
        public override string GetHttpVersion()
        {
            var k_Buffer = new StringBuilder("HTTP/", 8);
            k_Buffer.Append(mk_Request.ProtocolVersion.Major);
            k_Buffer.Append('.');
            k_Buffer.Append(mk_Request.ProtocolVersion.Minor);
            return k_Buffer.ToString();
        }

        public override string GetLocalAddress()
        {
            return mk_Request.LocalEndPoint.Address.ToString();
        }

        public override int GetLocalPort()
        {
            return mk_Request.LocalEndPoint.Port;
        }

        public override string GetQueryString()
        {
            // Reads the text after the first '?' of the possibly rewritten address, without the
            // '?', or an empty string when there is none.
            string k_Url = mk_RequestUri.OriginalString;
            int k_QueryIndex = k_Url.IndexOf('?');
            if (k_QueryIndex == -1)
                return String.Empty;
            return k_Url.Substring(k_QueryIndex + 1);
        }

        public override string GetRawUrl()
        {
            return mk_RequestUri.PathAndQuery;
        }

        public override string GetRemoteAddress()
        {
            return mk_Request.RemoteEndPoint.Address.ToString();
        }

        public override int GetRemotePort()
        {
            return mk_Request.RemoteEndPoint.Port;
        }

        /// <summary>
        /// Uses the decoded local path, the same value as GetFilePath.
        /// </summary>
        public override string GetUriPath()
        {
            return GetFilePath();
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            // The listener takes the length and the chunked encoding through its properties only;
            // any other known header index is cast directly to HttpResponseHeader, so both
            // enumerations must list headers in the same order.
            if (index == HeaderContentLength)
                mk_Response.ContentLength64 = long.Parse(value, CultureInfo.InvariantCulture);
            else if (index == HeaderTransferEncoding)
                mk_Response.SendChunked = value.Equals("chunked", StringComparison.OrdinalIgnoreCase);
            else
                mk_Response.Headers[(HttpResponseHeader)index] = value;
        }

        public override void SendResponseFromFile(IntPtr ar_Handle, long al_Offset, long al_Length)
        {
            if (al_Length == 0)
                return;

            // The handle belongs to the caller, so the SafeFileHandle is created without ownership
            // and closing the stream leaves the handle open.
            using (var k_Stream = new FileStream(new SafeFileHandle(ar_Handle, false), FileAccess.Read))
            {
                SendResponseFromFile(k_Stream, al_Offset, al_Length);
            }
        }

        public override void SendResponseFromFile(string as_Filename, long al_Offset, long al_Length)
        {
            if (al_Length == 0)
                return;

            // Opens the file for reading while allowing other readers, with a 64 KiB stream buffer
            // matching the chunk size.
            using (var k_Stream = new FileStream(as_Filename, FileMode.Open, FileAccess.Read, FileShare.Read, 64*1024))
            {
                SendResponseFromFile(k_Stream, al_Offset, al_Length);
            }
        }

        public override void SendResponseFromMemory(byte[] ak_Data, int ai_Length)
        {
            if (ai_Length == 0)
                return;

            mk_Response.OutputStream.Write(ak_Data, 0, ai_Length);
        }

        public override void SendStatus(int ai_StatusCode, string as_StatusDescription)
        {
            mk_Response.StatusCode = ai_StatusCode;
            mk_Response.StatusDescription = as_StatusDescription;
        }

        public override void SendUnknownResponseHeader(string as_Name, string as_Value)
        {
            mk_Response.Headers[as_Name] = as_Value;
        }

        /// <summary>
        /// Closing the response sends it to the client. Clearing mk_Response makes later calls,
        /// from EndOfRequest or Dispose, return at once, and any error while closing is traced
        /// rather than thrown.
        /// </summary>
        public override void CloseConnection()
        {
            if (mk_Response == null)
                return;

            try
            {
                mk_Request.InputStream.Close();
                mk_Response.Close();

                mk_Request = null;
                mk_Response = null;
                ms_PhysicalDir = null;
                ms_RelVirtualDir = null;
                ms_DefaultUrl = null;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }

        public override string GetAppPath()
        {
            return ms_RelVirtualDir;
        }

        public override string GetAppPathTranslated()
        {
            return ms_PhysicalDir;
        }

        /// <summary>
        /// Reads up to ai_Length bytes into the start of the buffer and returns the count, which is
        /// 0 once the body is exhausted.
        /// </summary>
        public override int ReadEntityBody(byte[] ak_Buffer, int ai_Length)
        {
            return mk_Request.InputStream.Read(ak_Buffer, 0, ai_Length);
        }

        public override string GetUnknownRequestHeader(string as_Name)
        {
            return mk_Request.Headers[as_Name];
        }

        /// <summary>
        /// Builds the name and value pairs once per request for every header whose name has no
        /// known-header index, and returns the cached array afterwards.
        /// </summary>
        public override string[][] GetUnknownRequestHeaders()
        {
            if (mk_UnknownRequestHeaders == null)
            {
                var k_Headers = new List<string[]>(mk_Request.Headers.Count);
                for (int k_Index = 0; k_Index != mk_Request.Headers.Count; k_Index++)
                {
                    string k_Name = mk_Request.Headers.Keys[k_Index];
                    if (GetKnownRequestHeaderIndex(k_Name) == -1)
                        k_Headers.Add(new string[] { k_Name, mk_Request.Headers[k_Index] });
                }
                mk_UnknownRequestHeaders = k_Headers.ToArray();
            }
            return mk_UnknownRequestHeaders;
        }

        /// <summary>
        /// Content type, length and user agent come from the typed request properties; any other
        /// index is looked up by its known header name in the raw header collection.
        /// </summary>
        public override string GetKnownRequestHeader(int ai_Index)
        {
            switch (ai_Index)
            {
                case HttpWorkerRequest.HeaderContentType:
                    return mk_Request.ContentType;
                case HttpWorkerRequest.HeaderContentLength:
                    return mk_Request.ContentLength64.ToString();
                case HttpWorkerRequest.HeaderUserAgent:
                    return mk_Request.UserAgent;
                default:
                    return mk_Request.Headers[GetKnownRequestHeaderName(ai_Index)];
            }
        }

        /// <summary>
        /// Answers only HTTPS, as "on" or "off" depending on the connection, and HTTP_USER_AGENT;
        /// every other name yields null.
        /// </summary>
        public override string GetServerVariable(string as_Name)
        {
            switch (as_Name)
            {
                case "HTTPS":
                    if (!mk_Request.IsSecureConnection)
                        return "off";
                    return "on";
                case "HTTP_USER_AGENT":
                    return mk_Request.UserAgent;
            }
            return null;
        }

        public override string GetServerName()
        {
            return mk_RequestUri.Host;
        }

        public override string GetFilePath()
        {
            return mk_RequestUri.LocalPath;
        }

        public override string GetFilePathTranslated()
        {
            // Assumes the path begins with the virtual directory; for example, "/app/a/b.aspx"
            // under "/app/" maps to PhysicalDir + "a/b.aspx" (with this system's separator).
            string k_LocalPath = GetFilePath().Substring(ms_RelVirtualDir.Length);
            return ms_PhysicalDir + k_LocalPath.Replace('/', Path.DirectorySeparatorChar);
        }

        public override string MapPath(string as_VirtualPath)
        {
            // A virtual path inside the application maps below the physical folder; any other path
            // has no physical location.
            if (as_VirtualPath == null || !(as_VirtualPath + "/").StartsWith(ms_RelVirtualDir, StringComparison.OrdinalIgnoreCase))
                return null;
            // For "/app" under "/app/", the appended slash makes it match and the length test
            // gives an empty rest, so the physical folder itself is returned. "/app/img/a.png"
            // gives the folder plus "img" and "a.png" joined by this system's separator. The
            // prefix test ignores case.
            string k_LocalPath = as_VirtualPath.Length > ms_RelVirtualDir.Length ? as_VirtualPath.Substring(ms_RelVirtualDir.Length) : String.Empty;
            return ms_PhysicalDir + k_LocalPath.Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// No extra path info is split off, so the whole path counts as the file path.
        /// </summary>
        public override string GetPathInfo()
        {
            return String.Empty;
        }

        /// <summary>
        /// Same as EndOfRequest; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            CloseConnection();
        }
    }
}
