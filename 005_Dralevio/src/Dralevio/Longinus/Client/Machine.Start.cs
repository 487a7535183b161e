#region using directives

using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Common.LogMessages;
using Dralevio.Configuration.ConfigFile;
using Dralevio.Configuration.Manager;
using Dralevio.Configuration.ReaderWriter;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Common;
using SiteKiosk.Remote.Client;

#endregion

namespace Dralevio.Longinus.Client
{
	/// <summary>
	/// The start of the machine: environment, configuration and components from the loader
	/// configuration; Dispose disposes the components after StopAsync.
	/// </summary>
	public partial class Machine : IDisposable
	{
		/// <summary>The component set activated at start ("first" and "middle" follow on registration, "last" at stop).</summary>
		public const string StartSet = "start";

		/// <summary>The configuration kept in the product's main configuration file.</summary>
		public const string MainConfigurationName = "Main";

		/// <summary>The configuration kept in the product's local configuration file.</summary>
		public const string LocalConfigurationName = "Local";

		/// <summary>The configuration the configuration info component reports to the server (file IfSConfig.config beside the others).</summary>
		public const string IfSConfigurationName = "IfSConfig";

		/// <summary>The environment variable that names the folder the components keep their data in.</summary>
		public const string ComponentDataPathVariable = "ComponentDataPath";

		private k_ComponentLoader m_Loader;

		/// <summary>
		/// Starts from the loader configuration: the product environment from its Arguments
		/// (ProductSettings), the main and local configuration files, then its components; the
		/// start set is activated and the services Machine uses are taken from the components.
		/// A client registered already connects to its server.
		/// </summary>
		public void Start(string as_LoaderConfigFile)
		{
			m_Logger.Info("Starting with loader configuration {0}.", as_LoaderConfigFile);
			XElement lk_LoaderConfig = XDocument.Load(as_LoaderConfigFile).Root;

			ProductEnvironmentDescription lk_Environment = CreateEnvironment(lk_LoaderConfig);
			m_Logger.Info("Data folder: {0}; configuration folder: {1}.", m_AppCommonDataDirectory, lk_Environment.ProductConfigDirectory);

			var lk_Configurations = new k_ConfigurationManager(m_EventBroker);
			AddConfiguration(lk_Configurations, MainConfigurationName, lk_Environment.ProductMainConfigFilePath);
			AddConfiguration(lk_Configurations, LocalConfigurationName, lk_Environment.ProductLocalConfigFilePath);
			AddConfiguration(lk_Configurations, IfSConfigurationName, lk_Environment.ExpandPath("$(ProductConfigDir)/" + IfSConfigurationName + ".config"));
			m_OwnServiceTable.Register<IConfigurationManager>(lk_Configurations);
			m_OwnServiceTable.Register<IConfigFileManager>(lk_Configurations);

			m_Loader = new k_ComponentLoader(this, m_LoggerFactory.Create(typeof(k_ComponentLoader)));
			m_ComponentLoader = m_Loader;
			m_Loader.Load(lk_LoaderConfig);
			m_ComponentLoader.ActivateSet(StartSet);

			TryFind(out m_ClientLogic);
			TryFind(out m_ClientRegistration);
			TryFind(out m_SessionStorage);
			TryFind(out m_MessageLog);
			TryFind(out m_sessionInfo);
			TryFind(out m_ClientStorage);

			if(m_ClientRegistration != null)
			{
				m_ClientRegistration.RegistrationChanged += OnClientRegistrationChanged;
			}

			if(TryFind(out IAppTracker appTracker))
			{
				appTracker.ApplicationConfiguredFeaturesChanged += OnApplicationConfiguredFeaturesChanged;
				appTracker.ApplicationConfigurationChanged += OnApplicationConfigurationChanged;
			}

			if(TryFind(out IBlackboardManager blackboard))
			{
				FixInstallPath(lk_Environment, blackboard);
				SetVncPort(blackboard, out m_VncPassword);
			}

			// A registration kept from an earlier start counts as succeeded: the connection and the sets follow.
			if(m_ClientRegistration != null && m_ClientRegistration.IsRegistered)
			{
				OnClientRegistrationChanged(m_ClientRegistration, e_RegistrationChange.RegistrationSucceeded);
			}

			LogMessage(e_LogMessageType.OperationSystemCS, e_LogLevel.Info, "Launcher is started.", null);
			m_Logger.Info("Started.");
		}

		/// <summary>Disposes the components, in reverse order.</summary>
		public void Dispose()
		{
			m_Loader?.Dispose();
			m_Loader = null;
		}

		private ProductEnvironmentDescription CreateEnvironment(XElement ak_LoaderConfig)
		{
			XElement lk_Arguments = ak_LoaderConfig.Elements().FirstOrDefault(e => e.Name.LocalName == "Arguments");
			ProductSettings lk_Settings = lk_Arguments == null ? new ProductSettings()
				: (ProductSettings)k_ConfigurationElementProcessor.DeserializeXml(typeof(ProductSettings), lk_Arguments);
			ProductInfoSettings lk_Product = lk_Settings.ProductInfo ?? new ProductInfoSettings();
			EnvironmentSettings lk_Paths = lk_Settings.Environment ?? new EnvironmentSettings();

			var lk_Environment = new ProductEnvironmentDescription(new k_OperatingSystem(), lk_Product.CompanyName, lk_Product.Name, lk_Product.Version,
				lk_Paths.ProductDirectory, lk_Paths.ProductConfigDirectory, lk_Paths.ProductMainConfigFilePath, lk_Paths.ProductLocalConfigFilePath,
				lk_Paths.ProductLicenseDirectory, null);
			lk_Environment.AddEnvironmentVariable(ComponentDataPathVariable, m_AppCommonDataDirectory);
			FixEnvVariables(lk_Environment);

			SetEnvironmentDescription(lk_Environment);
			m_OwnServiceTable.Register<IEnvironmentDescription>(lk_Environment);
			m_OwnServiceTable.Register<IEditableEnvironmentDescription>(lk_Environment);
			m_OwnServiceTable.Register<IProductEnvironmentDescription>(lk_Environment);
			return lk_Environment;
		}

		private void AddConfiguration(k_ConfigurationManager ak_Configurations, string as_Name, string as_FullFileName)
		{
			m_Logger.Info(File.Exists(as_FullFileName) ? "Configuration {0}: {1}" : "Configuration {0}: {1} (new)", as_Name, as_FullFileName);
			Directory.CreateDirectory(Path.GetDirectoryName(as_FullFileName));
			ak_Configurations.AddConfiguration(as_Name, new k_Configuration { Source = CreateConfigSource(as_FullFileName) });
		}

		/// <summary>The registration with the server succeeded: the connection runs.</summary>
		private void StartClientCommunicationForServer(ServerInfo info)
		{
			m_Logger.Info("Registered with {0}:{1} as machine {2}.", info.ServerHostOrIpAddress, info.ServerPort, info.MachineId);
			m_ClientLogic?.Start();
		}

		/// <summary>The registration was removed.</summary>
		private void StopClientCommunicationForServer()
		{
			m_Logger.Info("Unregistered.");
			m_Unregistered?.Invoke(this);
		}

		/// <summary>The configured features of the applications as they stand, without a sender.</summary>
		private void OnApplicationConfiguredFeaturesChanged()
		{
			OnApplicationConfiguredFeaturesChanged(null, null);
		}
	}
}
