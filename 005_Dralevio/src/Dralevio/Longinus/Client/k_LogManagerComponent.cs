/*
 * Builds the log manager from configuration arguments and publishes it to the surrounding service
 * locator, then keeps its disabled-message conditions in step with the configuration. Initialize
 * creates the manager over a database file, loads the disabled messages, subscribes to path-change
 * events and registers the manager under three log interfaces. When a path-change event names this
 * component's configuration name and path, the disabled messages are fetched again. Dispose undoes
 * the subscription and registrations and disposes the manager. FindService answers lookups made
 * through this component itself.
 */
using System;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Common.LogMessages;
using Dralevio.Configuration;
using Dralevio.Configuration.Manager;
using Dralevio.Framework;
using Dralevio.Longinus.Client;
using SiteKiosk.Remote.Client;
using NLog;
using System.Xml.Serialization;

namespace Dralevio.Longinus.Client
{
    /// <summary>
    /// Configuration component for the log manager.
    /// </summary>
    [ComponentConfigurationType(typeof(k_Arguments))]
    public class k_LogManagerComponent : IComponent, IServiceLocator, IDisposable
    {
        static private NLog.Logger s_logger = LogManager.GetCurrentClassLogger();

        #region IComponent implementation
        //---------------------------------------------------------------------------


        /// <summary>
        /// Initialize the logger object with necessary dependencies.
        /// </summary>
        /// <param name="svLocator">Component manager.</param>
        /// <param name="arguments">Configuration arguments.</param>
        /// <exception cref="Exception">Failed to configure.</exception>
        public void Initialize(IServiceLocator svLocator, object arguments)
        {
            m_arguments = arguments as k_Arguments;
            // A null argument or one of another type ends initialization here, and the exception
            // message includes the argument value.
            if (m_arguments == null) throw new Exception(FormattableString.Invariant($"Incompatible parameter {arguments}"));

            // LogDbFullName is the only required setting; MaximumMessages and DefaultFacility have
            // fallbacks below.
            if (m_arguments.LogDbFullName == null) throw new Exception(FormattableString.Invariant($"file name (LogDbFullName) is undefined"));

            m_ExternalLocator = svLocator;

            // The configured name is expanded by the environment description before the log
            // manager receives it.
            var sFile = m_ExternalLocator.GetEnvironmentDescription().ExpandPath(m_arguments.LogDbFullName);

            // The database factory and the configuration manager are fetched with FindThrow, while
            // the event broker below is optional and fetched with TryFind.
            var factory = m_ExternalLocator.FindThrow<IDbFactoryCreator>();
            // A missing MaximumMessages becomes 500000, so a configuration without that element
            // still gets a cap of 500000 messages; a missing DefaultFacility becomes an empty
            // string.
            m_logManager = new k_LogManager(factory.Create(), sFile, m_arguments.MaximumMessages.GetValueOrDefault(500000), m_arguments.DefaultFacility ?? string.Empty);
            m_ConfigurationManager = m_ExternalLocator.FindThrow<IConfigurationManager>();
            // This call must come after both m_logManager and m_ConfigurationManager are assigned,
            // because FetchConfiguration clears and sets conditions on the first and reads
            // settings through the second.
            FetchConfiguration();//read config and set the disabled catergories

            // Without a broker no reload on path change happens, and the conditions stay as first
            // fetched.
            if (m_ExternalLocator.TryFind(out IEventBroker oBroker))
            {
                oBroker.AddHandler(EventStrings.PathChange, OnPathChange);
            }

            // The same instance is registered under three interfaces; Dispose unregisters these
            // same three.
            m_ExternalLocator.TryRegister<IMessageLog>(m_logManager);
            m_ExternalLocator.TryRegister<IMessageLogWithTime>(m_logManager);
            m_ExternalLocator.TryRegister<ILogManager>(m_logManager);


        }
        #endregion

        #region IServiceLocator implementation
        //---------------------------------------------------------------------------

        /// <summary>
        /// Find service by type.
        /// </summary>
        /// <param name="ak_Type">The type of requested service object.</param>
        /// <returns>The service object.</returns>
        /// <remarks>Returns null if the service of the requested type could not be found.</remarks>
        public object FindService(Type ak_Type)
        {
            // Only IMessageLog and ILogManager are answered here; any other type falls through to
            // null.
            if (ak_Type == typeof(IMessageLog))
                return m_logManager;

            if (ak_Type == typeof(ILogManager))
                return m_logManager;

            return null;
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

            // m_ExternalLocator is set to null below, so a second Dispose call skips unsubscribing
            // and unregistering.
            if (m_ExternalLocator != null)
            {
                if (m_ExternalLocator.TryFind(out IEventBroker oBroker))
                {
                    oBroker.RemoveHandler(EventStrings.PathChange, OnPathChange);
                }

                m_ExternalLocator.TryUnregister<IMessageLog>(m_logManager);
                m_ExternalLocator.TryUnregister<ILogManager>(m_logManager);
                m_ExternalLocator.TryUnregister<IMessageLogWithTime>(m_logManager);

                m_ExternalLocator = null;
            }

            // The field is cleared after disposal, and the null-conditional calls in
            // FetchConfiguration then do nothing.
            m_logManager.SafeDispose();
            m_logManager = null;

        }
        #endregion

        #region Private methods
        //---------------------------------------------------------------------------
        private void OnPathChange(object sender, EventArgs args)
        {
            // Event arguments of any other shape are ignored, as are events arriving before
            // Initialize has stored the arguments.
            EventArgs<string, string, object?>? eventArgs = args as EventArgs<string, string, object?>;
            if (eventArgs == null || m_arguments == null) return;
            // Both values must match; with Name "A" and Path "B", an event carrying ("A", "B", …)
            // reloads, while ("A", "C", …) does not.
            if (eventArgs.Value1 == m_arguments.Name && eventArgs.Value2 == m_arguments.Path)
            {
                FetchConfiguration();
            }
        }

        private void FetchConfiguration()
        {
            // Conditions are cleared first, so a reload that finds no disabled messages leaves the
            // manager with none, rather than keeping the previous list.
            m_logManager?.ClearConditions();
            LogManagerSettings? lmSettings = null;
            // Name and Path together locate the LogManagerSettings element; if either is missing,
            // nothing is fetched and the conditions stay cleared.
            if (m_arguments is not null && m_arguments.Name is not null && m_arguments.Path is not null)
            {
                try
                {
                    // Any exception from the lookup is caught and logged at debug level only,
                    // leaving lmSettings null, which has the same effect as having no settings.
                    lmSettings = m_ConfigurationManager?.GetElement<LogManagerSettings>(m_arguments.Name, m_arguments.Path);
                }
                catch (Exception e)
                {
                    s_logger?.Debug($"Fetching the settings has thrown an exception (this is common!): {e.ToString()}");
                }
            }
            else
            {
                s_logger?.Debug($"Could not fetch the settings from configuration, because either m_arguments is null, or name or path is null.");
            }
            s_logger?.Debug($"Fetched settings is { (lmSettings == null ? "null" : "not null") }");
            s_logger?.Debug($"lmSettings != null && lmSettings.DisabledMessages != null is { (lmSettings != null && lmSettings.DisabledMessages != null ? "not null" : "null") }");
            // Only a non-empty DisabledMessages list is applied; a null or empty list leaves the
            // cleared state in place.
            if (lmSettings?.DisabledMessages != null && lmSettings.DisabledMessages.Count != 0)
            {

                m_logManager?.SetConditions(lmSettings.DisabledMessages);
            }
        }
        #endregion

        #region Private member fields
        //---------------------------------------------------------------------------
        IServiceLocator? m_ExternalLocator;

        /// <summary>
        /// Kept after Initialize so that OnPathChange can compare the event against Name and Path,
        /// and FetchConfiguration can use them for lookups.
        /// </summary>
        k_Arguments? m_arguments;
        private k_LogManager? m_logManager;
        private IConfigurationManager? m_ConfigurationManager;
        #endregion

        #region Helper classes
        //---------------------------------------------------------------------------

        /// <summary>
        /// Implementation of arguments object.
        /// </summary>
        [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
        [ConfigurationElement]
        public class k_Arguments
        {
            string? m_logDbFullName;
            int? m_maximumMessages;
            string? m_defaultFacility;

            /// <summary>
            /// Exposed as Name and Path but serialized as the ConfigurationName and
            /// ConfigurationPath elements.
            /// </summary>
            string? m_configurationName;
            string? m_configurationPath;

            public k_Arguments()
            {
            }

            /// <summary>
            /// Configuration Name
            /// </summary>
            [XmlElement(ElementName = "ConfigurationName")]
            [ConfigurationProperty]
            public string? Name
            {
                get => m_configurationName;
                set => m_configurationName = value;
            }

            /// <summary>
            /// Configuration Path
            /// </summary>
            [XmlElement(ElementName = "ConfigurationPath")]
            [ConfigurationProperty]
            public string? Path
            {
                get => m_configurationPath;
                set => m_configurationPath = value;
            }

            /// <summary>
            /// Gets or sets the log database file name (full path).
            /// </summary>
            [XmlElement(ElementName = "LogDbFullName")]
            [ConfigurationProperty]
            public string? LogDbFullName
            {
                get => m_logDbFullName;
                set => m_logDbFullName = value;
            }

            /// <summary>
            /// Gets or sets the maximum allowed number of log messages. <c>null</c> if no limit is imposed.
            /// </summary>
            [XmlElement(ElementName = "MaximumMessages")]
            [ConfigurationProperty]
            public int? MaximumMessages
            {
                get => m_maximumMessages;
                set => m_maximumMessages = value;
            }

            /// <summary>
            /// Gets or sets default facility name.
            /// </summary>
            [XmlElement(ElementName = "DefaultFacility")]
            [ConfigurationProperty]
            public string? DefaultFacility
            {
                get => m_defaultFacility;
                set => m_defaultFacility = value;
            }

        }
        #endregion
    }
}
