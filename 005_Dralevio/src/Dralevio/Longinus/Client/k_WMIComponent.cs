using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Configuration;
using Dralevio.Framework;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client.Jobs;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.WmiExtension;
using SiteKiosk.Remote.Client;
using System.Xml.Serialization;
using SiteKiosk.Remote.Client.Instrumentation;

namespace Dralevio.Longinus.Client
{
    /// <summary>
    /// Component that provides WMI client job support.
    /// </summary>
    [ComponentConfigurationType(typeof(k_Arguments))]
    public class k_WMIComponent : IComponent, IServiceLocator, IDisposable, IClientJobCreator
    {
        #region Implementation of IComponent interface
        //---------------------------------------------------------------------------
        /// <summary>
        /// Initializes the component.
        /// </summary>
        /// <param name="ak_SvLocator">Service locator for accessing the component manager.</param>
        /// <param name="ak_Arguments">Look for arguments to the component via the component manager.</param>
        /// <exception cref="Exception">An extension has no public constructor.</exception>
        public void Initialize(IServiceLocator ak_SvLocator, Object? ak_Arguments)
        {
            m_logFactory = ak_SvLocator.FindThrow<ILoggerFactory>();
            m_wmiHelper = ak_SvLocator.FindThrow<IWmiHelper>();
            ak_SvLocator.FindThrow<IMonitorHelper>();
            ak_SvLocator.FindThrow<IOsHelper>();

            k_Arguments? settings = ak_Arguments as k_Arguments;
            if (settings is null || settings.Extensions is null || settings.Extensions.Length == 0)
                return;

            m_extensions = new Dictionary<string, Func<IWmiExtensionPlugin>>();
            foreach (var extension in settings.Extensions)
            {
                ConstructorInfo[] constructors = extension.Type.GetConstructors();
                if (!constructors.Any())
                    throw new Exception("No public constructor on extension");

                var parameters = constructors.First().GetParameters();
                var arguments = parameters.Select(parameter => ResolveService(ak_SvLocator, parameter.ParameterType, extension)).ToArray();

                m_extensions.Add(extension.WellKnownName, () => (IWmiExtensionPlugin)Activator.CreateInstance(extension.Type, arguments));
            }

            if (m_extensions.Count > 0)
            {
                if (ak_SvLocator.TryFind(out m_clientJobCreator))
                    m_clientJobCreator.AddJobCreator(this);
            }

            if (m_clientJobCreator is null) // cleanup plugin factories
                m_extensions = null;
        }
        #endregion

        #region Implementation of IServiceLocator interface
        //---------------------------------------------------------------------------
        /// <summary>
        /// Find service by type.
        /// </summary>
        /// <param name="ak_Type">The type of requested service object.</param>
        /// <returns>The service object.</returns>
        public Object? FindService(Type ak_Type)
        {
            return null;
        }
        #endregion

        #region Implementation of IClientJobCreator interface
        //---------------------------------------------------------------------------
        /// <summary>
        /// Gets a list of jobs that this creator supports.
        /// </summary>
        public string[] SupportedJobs => new string[] { CJobNames.CheckWMIStatus, CJobNames.CheckWMIStatusX };

        /// <summary>
        /// Creates the instance of the job based on the job string.
        /// </summary>
        /// <param name="jobName">The name of the job.</param>
        /// <returns>If the creator knows the job, returns the job instance, returns null otherwise.</returns>
        public IClientJob? Create(string jobName)
        {
            if (IsSupported(jobName))
                return new k_WMIClientJob(m_logFactory, m_wmiHelper, m_extensions);
            else
                return null;
        }

        /// <summary>
        /// Indicates if the job is supported or not.
        /// </summary>
        /// <param name="jobName">The name of the job.</param>
        /// <returns>Returns true if the job is supported.</returns>
        public bool IsSupported(string jobName)
        {
            return SupportedJobs.Contains(jobName);
        }

        #endregion

        #region IDisposable implementation
        //---------------------------------------------------------------------------

        /// <summary>
        /// See <see cref="IDisposable">IDisposable</see> for the generalities about Dispose.
        /// To guarantee that any system resource used by an object is released, Dispose can be called at several points in the lifetime of an object.
        /// </summary>
        public void Dispose()
        {
            m_extensions = null;

            if (m_clientJobCreator is not null)
                m_clientJobCreator.RemoveJobCreator(this);
            m_clientJobCreator = null;
        }
        #endregion

        /// <summary>
        /// Resolves a constructor argument of an extension plugin.
        /// </summary>
        private object? ResolveService(IServiceLocator serviceLocator, Type serviceType, k_ExtensionSettings extension)
        {
            if (serviceType == typeof(Dralevio.Framework.Diagnostic.ILogger))
                return m_logFactory?.Create("WmiExtension." + extension.WellKnownName);

            return serviceLocator.FindService(serviceType);
        }

        private Dictionary<string, Func<IWmiExtensionPlugin>>? m_extensions;
        private IProxyClientJobCreator? m_clientJobCreator;
        private ILoggerFactory? m_logFactory;
        private IWmiHelper? m_wmiHelper;

        #region Helper classes
        //---------------------------------------------------------------------------
        /// <summary>
        /// Implementation of arguments object.
        /// </summary>
        [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
        [ConfigurationElement]
        public class k_Arguments
        {
            private k_ExtensionSettings[]? m_extensions;

            /// <summary>
            /// Optional Settings of Extensions
            /// </summary>
            [XmlArray("Extensions")]
            [XmlArrayItem("Extension")]
            [ConfigurationProperty]
            [ConfigurationList("Task")]
            public k_ExtensionSettings[]? Extensions
            {
                get => m_extensions;
                set => m_extensions = value;
            }
        }

        /// <summary>
        /// Settings of an Extension
        /// </summary>
        public class k_ExtensionSettings
        {
            private string? m_wellKnownName;
            private string? m_type;

            /// <summary>
            /// Well-Known-Name
            /// </summary>
            [XmlAttribute("WellKnownName")]
            [ConfigurationProperty("WellKnownName")]
            public string? WellKnownName
            {
                get => m_wellKnownName;
                set => m_wellKnownName = value;
            }

            [XmlAttribute("Type")]
            [ConfigurationProperty("Type")]
            public string? TypeString
            {
                get => m_type;
                set => m_type = value;
            }

            [XmlIgnore]
            public Type? Type
            {
                get => Type.GetType(m_type);
            }
        }
        #endregion
    }
}
