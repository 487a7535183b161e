using System;
using System.Collections.Generic;

namespace Dralevio.Common.Components
{
    /// <summary>
    /// A simple component that holds a list of services provides.
    /// </summary>
    public class k_Component : IComponent, IServiceLocator, IDisposable
    {
        /// <summary>
        /// The service locator.
        /// </summary>
        protected IServiceLocator mk_SvLocator;

        /// <summary>
        /// The arguments.
        /// </summary>
        protected object mk_Arguments;

        /// <summary>
        /// The list of services.
        /// </summary>
        protected List<object> mk_Services;

        /// <summary>
        /// Initializes a new instance of the <see cref="k_Component"/> class.
        /// </summary>
        /// <remarks>
        /// This constructor is a protected constructor so that subclasses may
        /// pass in the services-array without exposing it to other classes.
        /// </remarks>
        /// <param name="ak_Services">The services.</param>
        protected k_Component(params object[] ak_Services)
        {
            // The list is copied from the array, so later changes to the caller's array do not
            // reach the services. A null array throws here, while an empty one gives a component
            // that finds nothing.
            mk_Services = new List<object>(ak_Services);
        }

        /// <summary>
        /// Initializes this object with the given service locator and arguments.
        /// </summary>
        /// <param name="ak_SvLocator">Contains references to all registered instances.</param>
        /// <param name="ak_Arguments">The arguments needed for initialization.</param>
        public virtual void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
        {
            mk_SvLocator = ak_SvLocator;
            mk_Arguments = ak_Arguments;
        }

        /// <summary>
        /// When implemented, releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="T:Dralevio.Common.Components.IComponent"/> is reclaimed by garbage collection.
        /// </summary>
        public virtual void Dispose()
        {
            // dispose all disposables
            if (mk_Arguments is IDisposable)
            {
                ((IDisposable)mk_Arguments).Dispose();
            }

            foreach (object lk_Service in mk_Services)
            {
                // Each disposable service is disposed once per call; the list is kept, so a second
                // call disposes them again.
                if (lk_Service is IDisposable)
                {
                    ((IDisposable)lk_Service).Dispose();
                }
            }

            // remove reference
            mk_SvLocator = null;
            // The services list is not cleared, so FindService still returns the disposed services
            // afterwards.
            mk_Arguments = null;
        }

        /// <summary>
        /// Method needed to locate all services stored in this component.
        /// </summary>
        /// <remarks>List is iterated and any service that is assignable will be returned.</remarks>
        /// <param name="ak_InterfaceType">Type required.</param>
        /// <returns>An instance of one of the objects that fulfills this request.</returns>
        public virtual object FindService(Type ak_InterfaceType)
        {
            // Services are searched in constructor order and the first match wins, so order
            // decides which of two matching services is returned.
            foreach (object lk_Service in mk_Services)
            {
                // Assignability rather than exact type match, so asking for an interface or base
                // class finds any implementing service.
                if (ak_InterfaceType.IsAssignableFrom(lk_Service.GetType()))
                {
                    return lk_Service;
                }
            }

            // Null means no service matched; this method does not consult the stored service
            // locator.
            return null;
        }
    }
}
