using System;
using Dralevio.Common.Components;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Net.JobSystem;
using Dralevio.Longinus.Common.JobSystem;
using Dralevio.Longinus.Common.WcfHost;

namespace Dralevio.Longinus.Client.Service
{
  /// <summary>
  /// Serves the client's services to the programs of this machine (the kiosk plug-in) through the
  /// WcfHost the launcher hands in (IWcfHost; without one nothing is served): the registration,
  /// the application tracker, the message log and the job pool, each a host of its own with one
  /// service at SrcService/&lt;name&gt;, the contract's name without the "I" and a trailing "Service".
  /// </summary>
  public class k_ClientServicesComponent : IComponent
  {
    private static readonly ILogger sk_Log = LoggerFactory.Default.Create(nameof(k_ClientServicesComponent));
    private IWcfHost mk_Host;

    public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
    {
      if (!ak_SvLocator.TryFind(out mk_Host))
      {
        sk_Log.Info("No WCF host: the client's services are not served");
        return;
      }
      Serve("ClientRegistration", typeof(IClientRegistration), ak_SvLocator.FindThrow<Net.IClientRegistration>());
      Serve("AppTracker", typeof(IAppTrackerService), ak_SvLocator.FindThrow<IAppTracker>());
      Serve("MessageLog", typeof(IMessageLogService), ak_SvLocator.FindThrow<ILogManager>());
      Serve("Job", typeof(IJobService), ak_SvLocator.FindThrow<IJobPool>());
    }

    public object FindService(Type ak_Type)
    {
      return null;
    }

    public void Dispose()
    {
      if (mk_Host != null)
        foreach (var lk_Service in mk_Host.Services)
          mk_Host.RemoveHost(lk_Service.HostName);
      mk_Host = null;
    }

    private void Serve(string as_Name, Type ak_Contract, object ak_Instance)
    {
      mk_Host.AddHost(ak_Instance, as_Name);
      mk_Host.AddService(as_Name, as_Name, new k_ServiceConfig { Contract = ak_Contract, Binding = e_Binding.Http, Address = "SrcService/" + as_Name });
      sk_Log.Info("Serving {0} at SrcService/{0}", as_Name);
    }
  }
}
