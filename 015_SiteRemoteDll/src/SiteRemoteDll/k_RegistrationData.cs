using System;

namespace SiteRemoteDll
{
    /// <summary>
    /// The registration data the local client gave (IClientRegistration.GetRegistrationData).
    /// </summary>
    class k_RegistrationData
    {
        public bool mb_Registered;
        public string ms_HostName;
        public int mi_Port;
        public int mi_WebServicePort;
        public Guid machineGuid;
    }
}
