using System;
using System.Configuration;
using System.Diagnostics;
using System.ServiceModel;

namespace SiteRemoteDll.ServiceClient
{
    /// <summary>
    /// A client of one of the local client's services, the contract T. The channel opens on the
    /// first use of Face; EnsureValid opens a new one when there is none or it is no longer open
    /// (a failed call faults it); Dispose closes it, and the next use opens another.
    /// </summary>
    public class k_ServiceClientBase<T> : IDisposable where T : class
    {
        /// <summary>
        /// The service's address: by default SrcService/ and the contract's name without the "I"
        /// and a trailing "Service" (IAppTrackerService: SrcService/AppTracker). A subclass sets its
        /// own in its static constructor.
        /// </summary>
        protected static EndpointAddress mk_EndpointAddress = new EndpointAddress("net.pipe://localhost/SrcService/" + ServiceName(typeof(T).Name));

        /// <summary>
        /// The setting ServiceBaseAddress in this assembly's config file. The services are reached
        /// over HTTP (Mono has no named pipes): the path of mk_EndpointAddress under this address.
        /// </summary>
        static readonly string ms_BaseAddress = ReadBaseAddress();

        ChannelFactory<T> mk_Factory;
        T mk_Face;

        public T Face
        {
            get
            {
                if (mk_Face == null)
                {
                    EnsureValid();
                }
                return mk_Face;
            }
        }

        /// <summary>
        /// True when the channel is open, after opening a new one if needed.
        /// </summary>
        public bool EnsureValid()
        {
            if (mk_Face != null && ((ICommunicationObject)mk_Face).State == CommunicationState.Opened)
            {
                return true;
            }
            Dispose();
            try
            {
                Uri k_Address = new Uri(new Uri(ms_BaseAddress), mk_EndpointAddress.Uri.AbsolutePath.TrimStart('/'));
                mk_Factory = new ChannelFactory<T>(new BasicHttpBinding(), new EndpointAddress(k_Address));
                mk_Face = mk_Factory.CreateChannel();
                ((ICommunicationObject)mk_Face).Open();
                return true;
            }
            catch (Exception e)
            {
                Trace.TraceError("{0:dd.MM.yy HH:mm:ss} Could not open {1}: {2}", DateTime.Now, typeof(T).Name, e.Message);
                Dispose();
                return false;
            }
        }

        public void Dispose()
        {
            Close((ICommunicationObject)mk_Face);
            Close(mk_Factory);
            mk_Face = null;
            mk_Factory = null;
        }

        static void Close(ICommunicationObject ak_Object)
        {
            if (ak_Object == null)
            {
                return;
            }
            try
            {
                if (ak_Object.State == CommunicationState.Opened)
                {
                    ak_Object.Close();
                }
                else
                {
                    ak_Object.Abort();
                }
            }
            catch
            {
                ak_Object.Abort();
            }
        }

        static string ServiceName(string as_Contract)
        {
            string s_Name = as_Contract.Substring(1);
            return s_Name.EndsWith("Service") ? s_Name.Substring(0, s_Name.Length - "Service".Length) : s_Name;
        }

        static string ReadBaseAddress()
        {
            try
            {
                return ConfigurationManager.OpenExeConfiguration(typeof(k_ServiceClientBase<T>).Assembly.Location).AppSettings.Settings["ServiceBaseAddress"]?.Value;
            }
            catch (ConfigurationException)
            {
                return null;
            }
        }
    }
}
