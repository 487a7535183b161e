/*
 * Client for the config-info service contract, reaching it over a named pipe on the local machine.
 */
using System;
using Dralevio.Longinus.Client.Monitoring;
using System.ServiceModel;

namespace SiteRemoteDll.ServiceClient
{
    class k_ConfigInfoServiceClient : k_ServiceClientBase<IConfigInfoService>, IDisposable
    {
        /// <summary>
        /// Runs once, before this type is first used, so the address is set before any call.
        /// </summary>
        static k_ConfigInfoServiceClient()
        {
            mk_EndpointAddress = new EndpointAddress("net.pipe://localhost/SrcService/ConfigInfo");
        }
    }
}
