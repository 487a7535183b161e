using System;
using System.Collections.Generic;

namespace Dralevio.Common.Components
{
	/// <summary>A table of services, one object per type it is registered as.</summary>
	public interface IGlobalServiceTable : IServiceLocator
	{
		/// <summary>False if a service is registered as that type already.</summary>
		bool TryRegister(Type ak_Type, object ak_Service);

		/// <summary>False if that object is not the service registered as that type.</summary>
		bool TryUnregister(Type ak_Type, object ak_Service);
	}

	public class k_GlobalServiceTable : IGlobalServiceTable
	{
		private readonly Dictionary<Type, object> mk_Services = new Dictionary<Type, object>();

		public object FindService(Type ak_Type)
		{
			lock (mk_Services)
				return mk_Services.TryGetValue(ak_Type, out object lk_Service) ? lk_Service : null;
		}

		public bool TryRegister(Type ak_Type, object ak_Service)
		{
			if (ak_Service == null)
				return false;
			lock (mk_Services)
			{
				if (mk_Services.ContainsKey(ak_Type))
					return false;
				mk_Services.Add(ak_Type, ak_Service);
				return true;
			}
		}

		public bool TryUnregister(Type ak_Type, object ak_Service)
		{
			lock (mk_Services)
				return mk_Services.TryGetValue(ak_Type, out object lk_Service) && ReferenceEquals(lk_Service, ak_Service) && mk_Services.Remove(ak_Type);
		}
	}
}
