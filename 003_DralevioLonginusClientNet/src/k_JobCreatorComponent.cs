/*
 * Builds a proxy job creator that delegates to a type-based creator, registers both under their
 * interfaces in the shared service locator, answers lookups for them directly and unregisters them
 * on disposal. Initialize must run before FindService returns anything but null.
 */
using System;

using Dralevio.Common.Components;

namespace Dralevio.Longinus.Client.Net {
   public class k_JobCreatorComponent : IComponent, IServiceLocator, IDisposable {
      #region Members

      IServiceLocator mk_SvLocator;
      IProxyClientJobCreator mk_JobCreator;
      ITypeBasedClientJobCreator mk_TypeBasedJobCreator;

      #endregion

      #region Methods

      #region IComponent Members

      public void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments) {
         mk_SvLocator = ak_SvLocator;

         mk_TypeBasedJobCreator = new k_TypeBasedClientJobCreator();

         // The type-based creator is added first so the proxy consults it; other components can
         // add more creators later through the registered proxy interface.
         mk_JobCreator = new k_ProxyClientJobCreator();
         mk_JobCreator.AddJobCreator(mk_TypeBasedJobCreator);
         mk_SvLocator.TryRegister<IClientJobCreator>(mk_JobCreator);
         mk_SvLocator.TryRegister<IProxyClientJobCreator>(mk_JobCreator);
         mk_SvLocator.TryRegister<ITypeBasedClientJobCreator>(mk_TypeBasedJobCreator);
      }

      #endregion

      #region IServiceLocator Members

      public object FindService(Type ak_Type) {
         if ((ak_Type == typeof(IClientJobCreator)) || (ak_Type == typeof(IProxyClientJobCreator)))
            return mk_JobCreator;
         if (ak_Type == typeof(ITypeBasedClientJobCreator))
            return mk_TypeBasedJobCreator;
         return null;
      }

      #endregion

      #region IDisposable Members

      /// <summary>
      /// Unregisters only when Initialize stored a locator; clearing it makes a second Dispose do
      /// nothing beyond nulling the fields.
      /// </summary>
      public void Dispose() {
         if (mk_SvLocator != null) {
            mk_SvLocator.TryUnregister<IClientJobCreator>(mk_JobCreator);
            mk_SvLocator.TryUnregister<IProxyClientJobCreator>(mk_JobCreator);
            mk_SvLocator.TryUnregister<ITypeBasedClientJobCreator>(mk_TypeBasedJobCreator);
            mk_SvLocator = null;
         }

         mk_JobCreator = null;
         mk_TypeBasedJobCreator = null;
      }

      #endregion

      #endregion
   }
}
