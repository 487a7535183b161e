/*
 * Hosts objects as WCF services. Each named host owns one object and a list of services, each with
 * a contract, a binding and an address under the base address. Adding or removing a service closes
 * the host's ServiceHost and opens a new one with all current endpoints, serving the object as a
 * single instance. A host with no services has no ServiceHost. All state sits in one dictionary
 * that every public member locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;


namespace Dralevio.Longinus.Common.WcfHost {
  /// <summary>
  /// The Longinus WcfHost: each host serves one object, a single instance, under the contracts of
  /// its services, each service at its address below the base address. A host is opened again with
  /// all its services whenever one is added or removed.
  /// </summary>
  public sealed class k_WcfHost : IWcfHost {
    private readonly Uri mk_BaseAddress;
    /// <summary>
    /// Keyed by host name. Each entry also keeps an IService without name or address that stands
    /// for the host itself.
    /// </summary>
    private readonly Dictionary<string, k_Host> mk_Hosts = new Dictionary<string, k_Host>();

    /// <param name="ak_BaseAddress">
    /// Address the services' addresses are relative to (ending with a "/")
    /// </param>
    public k_WcfHost(Uri ak_BaseAddress) {
      mk_BaseAddress = ak_BaseAddress;
    }

    public IService[] Services {
      // Lists each host's entry first and then its services: host A with services x and y gives
      // A's entry, x, y.
      get { lock (mk_Hosts) return mk_Hosts.Values.SelectMany(h => new IService[] { h.Entry }.Concat(h.Services)).ToArray(); }
    }

    public bool HasServices {
      // True once any host has a service; hosts alone do not count.
      get { lock (mk_Hosts) return mk_Hosts.Values.Any(h => h.Services.Count > 0); }
    }

    public void AddHost(object ak_Instance, string as_Name) {
      lock (mk_Hosts)
        mk_Hosts.Add(as_Name, new k_Host { Instance = ak_Instance, Entry = new k_Service { HostName = as_Name } });
    }

    public void AddHost(Type ak_Type, object[] ak_ConstructorParameters, string as_Name) {
      AddHost(Activator.CreateInstance(ak_Type, ak_ConstructorParameters), as_Name);
    }

    public void AddService(string as_HostName, string as_Name, k_ServiceConfig ak_ServiceConfig) {
      lock (mk_Hosts) {
        k_Host lk_Host = mk_Hosts[as_HostName];
        // An unknown host name throws KeyNotFoundException. Without a configured address, the
        // service's name is the relative address: a base ending in app/ and the name Calc give
        // app/Calc under it. Without the trailing slash, Uri would replace the base's last
        // segment.
        lk_Host.Services.Add(new k_Service { HostName = as_HostName, Name = as_Name, Address = new Uri(mk_BaseAddress, ak_ServiceConfig.Address ?? as_Name), Config = ak_ServiceConfig });
        // Reopening restarts every endpoint of the host, not only the new one.
        Open(lk_Host);
      }
    }

    public bool ContainsService(string as_HostName, string as_Name) {
      lock (mk_Hosts) return mk_Hosts.TryGetValue(as_HostName, out k_Host lk_Host) && lk_Host.Services.Any(s => s.Name == as_Name);
    }

    public bool RemoveHost(string as_Name) {
      lock (mk_Hosts) {
        if (!mk_Hosts.TryGetValue(as_Name, out k_Host lk_Host))
          return false;
        // The ServiceHost is closed before the entry, with its object and services, is dropped.
        Close(lk_Host.ServiceHost);
        return mk_Hosts.Remove(as_Name);
      }
    }

    public bool RemoveService(string as_HostName, string as_Name) {
      lock (mk_Hosts) {
        // RemoveAll drops every service of that name. The method returns false when the host is
        // unknown or no service had the name.
        if (!mk_Hosts.TryGetValue(as_HostName, out k_Host lk_Host) || lk_Host.Services.RemoveAll(s => s.Name == as_Name) == 0)
          return false;
        Open(lk_Host);
        return true;
      }
    }

    /// <summary>
    /// (Re)opens the host with its services; a host without services is closed.
    /// </summary>
    private static void Open(k_Host ak_Host) {
      Close(ak_Host.ServiceHost);
      // Cleared before the early return, so a host whose last service was removed holds no closed
      // ServiceHost.
      ak_Host.ServiceHost = null;
      if (ak_Host.Services.Count == 0)
        return;
      var lk_ServiceHost = new ServiceHost(ak_Host.Instance);
      var lk_Behavior = lk_ServiceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();
      // A ServiceHost built from an object needs single-instance mode, or Open throws.
      lk_Behavior.InstanceContextMode = InstanceContextMode.Single;
      // Without a synchronization context, calls run on WCF's own threads, not the thread that
      // opened the host.
      lk_Behavior.UseSynchronizationContext = false;
      foreach (k_Service lk_Service in ak_Host.Services)
        lk_ServiceHost.AddServiceEndpoint(lk_Service.Config.Contract, CreateBinding(lk_Service.Config.Binding), lk_Service.Address);
      lk_ServiceHost.Open();
      ak_Host.ServiceHost = lk_ServiceHost;
    }

    private static void Close(ServiceHost ak_ServiceHost) {
      try {
        ak_ServiceHost?.Close();
      }
      catch (CommunicationException) {
        // A host that faults while closing is aborted, so its resources are freed anyway.
        ak_ServiceHost.Abort();
      }
    }

    private static Binding CreateBinding(e_Binding ae_Binding) {
      if (ae_Binding == e_Binding.NetNamedPipe)
        return new NetNamedPipeBinding();
      return new BasicHttpBinding();
    }

    private sealed class k_Host {
      public object Instance;
      public k_Service Entry;
      public ServiceHost ServiceHost;
      public readonly List<k_Service> Services = new List<k_Service>();
    }

    private sealed class k_Service : IService {
      public string HostName { get; set; }
      public string Name { get; set; }
      public Uri Address { get; set; }
      public k_ServiceConfig Config;
    }
  }
}
