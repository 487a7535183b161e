/*
 * Builds the XML job manager from a configured file path, registers it as IClientJobManager in the
 * service locator, and also acts as a job creator for the job-result, job-control and suspended
 * jobs that need that manager. Initialize looks up the proxy creator, adds itself to it and hands
 * the proxy to the manager, so the component that registers the proxy must be initialized earlier
 * for stored jobs to be recreated. Dispose undoes the registrations and saves before disposing the
 * manager.
 */
using System;
using System.Xml.Serialization;

using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Net
{
    [ComponentConfigurationType(typeof(k_XmlClientJobManagerComponent.k_Arguments))]
    public class k_XmlClientJobManagerComponent: IComponent, IServiceLocator, IDisposable, IClientJobCreator
    {
        #region Arguments

        [XmlRoot("Arguments", Namespace = "http://schemas.vendor.example/Pcf/LoaderConfig/2006")]
        public class k_Arguments
        {
            /// <summary>
            /// Path to the job file, expanded through the environment description before use.
            /// </summary>
            [XmlElement("JobFilePath")]
            public String ms_JobFilePath;
        }

        #endregion

        k_Arguments mk_Arguments;
        k_XmlClientJobManager mk_JobManager;
        IServiceLocator mk_SvLocator;
        IProxyClientJobCreator mk_JobCreator;

        #region IComponent Members

        public void Initialize(IServiceLocator ak_SvLocator, Object ak_Arguments)
        {
            mk_SvLocator = ak_SvLocator;

            // A null or differently typed argument object leaves mk_Arguments null, which throws
            // at the path lookup below.
            mk_Arguments = ak_Arguments as k_Arguments;
            mk_JobCreator = (mk_SvLocator.FindService(typeof(IProxyClientJobCreator))) as IProxyClientJobCreator;
            if (mk_JobCreator != null)
            {
                mk_JobCreator.AddJobCreator(this);
            }

            // Create the service object
            IEnvironmentDescription lk_EnvDesc = mk_SvLocator.GetEnvironmentDescription();
            mk_JobManager = new k_XmlClientJobManager(lk_EnvDesc.ExpandPath(mk_Arguments.ms_JobFilePath), mk_JobCreator);

            // Stored jobs are not loaded here; LoadJobs has to be called on the manager.
            mk_SvLocator.TryRegister<IClientJobManager>(mk_JobManager);
        }

        #endregion

        #region IServiceLocator Members

        public Object FindService(Type ak_Type)
        {
            if (ak_Type == typeof(IClientJobManager))
                return mk_JobManager;

            return null;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if ((mk_SvLocator != null) && (mk_JobManager != null))
                mk_SvLocator.TryUnregister<IClientJobManager>(mk_JobManager);
            mk_SvLocator = null;

            if (mk_JobCreator != null) 
            {
                mk_JobCreator.RemoveJobCreator(this);
                mk_JobCreator = null;
            }

            if (mk_JobManager != null)
            {
                // Saving comes first because Dispose clears the job list.
                mk_JobManager.SaveJobs();
                mk_JobManager.Dispose();
                mk_JobManager = null;
            }
        }

        #endregion

        #region IClientJobCreator

        public String[] SupportedJobs {
            get {
                // SuspendedJob is not listed, although IsSupported and Create accept it.
                return new String[] {
                    "JobResult",
                    "JobControl"
                };
            }
        }

        /// <summary>
        /// Exact, case-sensitive match, so a name followed by arguments is not accepted here.
        /// </summary>
        public Boolean IsSupported(String name) {
            switch (name)
            {
                case "JobResult":
                case "JobControl":
                case "SuspendedJob":
                    return true;
                default:
                    return false;
            }
        }

        public IClientJob Create(String name) {
            switch (name)
            {
                case "JobResult":
                    // Created jobs share the manager; before Initialize it is null and
                    // k_JobResultClientJob throws ArgumentNullException.
                    return new k_JobResultClientJob(mk_JobManager);
                case "JobControl":
                    return new k_JobControlClientJob(mk_JobManager);
                case "SuspendedJob":
                    return new SuspendedJob();
                default:
                    return null;
            }
        }

        #endregion
    }
}
