/*
 * Creates the job pool that holds incoming jobs on the blackboard and publishes it as IJobPool,
 * both by registering it in the service locator and through FindService; Dispose unregisters and
 * disposes it.
 */
namespace Dralevio.Longinus.Client.SiteKioskJobSystem
{
    using Diagnostic;
    using System;
    using global::SiteKiosk.Remote.Client.SiteKiosk;
    using Common;
    using Common.Components;
    using Framework;
    using Microsoft;
    using Dralevio.Collections.SpecializedT;
    using Dralevio.Common.Components;
    using Dralevio.Framework.Diagnostic;
    using Dralevio.Longinus.Common.Blackboard;
    using static Dralevio.Longinus.Common.Blackboard.Local.RemoteClient;
    using Dralevio.Longinus.Common.JobSystem;
    using Dralevio.Longinus.Common.SiteKiosk;


    public class JobPoolComponent : Dralevio.Common.Components.IComponent
    {
        private static ILogger log = LoggerFactory.Default.Create( nameof(JobPoolComponent) );
        private Dralevio.Common.Components.IServiceLocator serviceLocator;
        IJobPool jobPool;


        public void Initialize( Dralevio.Common.Components.IServiceLocator ak_SvLocator, object ak_Arguments )
        {
            serviceLocator = ak_SvLocator;

            // The pool is backed by the blackboard manager at the IncomingJobs class path.
            jobPool = new k_BlackboardJobPool(
                ak_SvLocator.FindThrow<IBlackboardManager>(),
                k_ClassPath<IncomingJobs>.FP );

            serviceLocator.TryRegister(jobPool);
        }

        public object FindService( Type ak_Type )
        {
            if ( ak_Type == typeof(IJobPool) )
            {
                return jobPool;
            } 

            return null;
        }

        /// <summary>
        /// Unregisters before disposing, so the locator no longer hands out the pool once it is
        /// being disposed.
        /// </summary>
        public void Dispose()
        {
            if ( serviceLocator != null )
            {
                serviceLocator.TryUnregister( jobPool );
            }

            serviceLocator = null;
            jobPool.SafeDispose();
            jobPool = null;
        }
    }
}
