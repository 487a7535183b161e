/*
 * Connects this client to its server as a loadable component. Initialize reads its arguments,
 * optionally loading a stored ClientComponentArguments element from a named configuration. It then
 * builds the registration, command factory, WebSocket client and registrator, and publishes them
 * in the service locator. Activate and Deactivate start and stop the connection and block until
 * done. Blackboard handlers push master password and certificate-validation changes into the
 * registration, and registration events write server data back to the blackboard and persist it.
 * Initialize must run before Activate or Dispose, because both use the fields it sets.
 */
using System;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;

using Microsoft;

using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Configuration.Manager;
using Dralevio.Framework;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Net.WebSockets;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Client.Screenshot;
using Dralevio.Longinus.Common.Blackboard;
using Dralevio.Longinus.Common.Contracts;

using SiteKiosk.Remote.Client;

using CtS = Dralevio.Longinus.Common.Blackboard.CtS;
using StC = Dralevio.Longinus.Common.Blackboard.StC;
using Local = Dralevio.Longinus.Common.Blackboard.Local;

namespace Dralevio.Longinus.Client.Net
{
	/////////////////////////////////////////////////////////////////////////

	[ComponentConfigurationTypeAttribute( typeof( k_ClientComponent.k_Arguments ) )]
	public class k_ClientComponent:
		IComponent,
		IServiceLocator,
		IDisposable,
		IActivatable
	{
		/////////////////////////////////////////////////////////////////////
	
		public k_ClientComponent()
		{
		}

		/// ///////////////////////////////////////////////////////////////
	
		[XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
		public class k_Arguments
		{
			[XmlElement( "Server" )] public k_ServerArguments mk_Server = null;
			/// <summary>
			/// SetEnvironment loads the stored arguments only when both this name and
			/// ConfigurationPath are set, and OnRegistrationChange writes updates back under the
			/// same name and path.
			/// </summary>
			[XmlElement( "ConfigurationName" )] public string ms_ConfigurationName = null;
			[XmlElement( "ConfigurationPath" )] public string ms_ConfigurationPath = null;
		}

		/// //////////////////////////////////////////////////////////////

		public class k_ServerArguments
		{
			/// <summary>
			/// All three are XML attributes kept as raw strings; the port is not parsed here.
			/// </summary>
			[XmlAttribute( "DnsName" )] public string ms_DnsName = null;
			[XmlAttribute( "IpAddress" )] public string ms_IpAddress = null;
			[XmlAttribute( "Port" )] public string ms_Port = null;
		}

		/// /////////////////////////////////////////////////////////////

		private void OnMasterPasswordChange( int blackboardId,
											 string prefix,
											 e_BlackboardChangeType change,
											 string key,
											 r_Expirable? oldValue,
											 r_Expirable? newValue )
		{
			// This is registered only for Modify events, and only a non-null string value reaches
			// the registration; anything else leaves the master password as it was.
			if ( newValue.HasValue )
			{
				if ( newValue.Value.Value != null && newValue.Value.Value is string )
				{
					m_ClientRegistration.SetMasterPassword( newValue.Value.Value as string );
				}
			}
		}

		/// ////////////////////////////////////////////////////////
		private void OnValidateServerCertificateChange( int blackboardId,
														string prefix,
														e_BlackboardChangeType change,
														string key,
														r_Expirable? oldValue,
														r_Expirable? newValue )
		{
			if ( newValue.HasValue )
			{
				if ( newValue.Value.Value != null )
				{
					if ( newValue.Value.Value is bool )
					{
						var on = (bool)newValue.Value.Value;
						var serverInfo = m_ClientRegistration.GetRegistrationData();
						// Comparing with the current registration data means a repeated value
						// causes no update and no log entry.
						if ( serverInfo.ValidateServerCertificate != on )
						{
							serverInfo.ValidateServerCertificate = on;
							m_ClientRegistration.UpdateRegistrationData( serverInfo, false );
							m_Logger.Info( "New Validation status for server cert: {0}", on );
						}
					}
				}
			}
		}

		/////////////////////////////////////////////////////////////

		private void OnRegistrationChange( IClientRegistration registration, e_RegistrationChange change )
		{
			m_Logger.Info( "on registration change: {0}", change );
			// MasterPasswordChanged skips both blackboard writes below but still persists the
			// configuration.
			if ( change == e_RegistrationChange.RegisterCompleted ||
				 change == e_RegistrationChange.UpdateCompleted ||
				 change == e_RegistrationChange.MasterPasswordChanged )
			{
				var serverInfo = m_ClientRegistration.GetRegistrationData();
				if ( change == e_RegistrationChange.UpdateCompleted ||
					 change == e_RegistrationChange.RegisterCompleted )
				{
					// Writes the registration's flag into the key that
					// OnValidateServerCertificateChange watches; that handler then finds the same
					// value in GetRegistrationData and does nothing.
					m_Blackboard.CmpNSetValue( k_ClassPath<CtS.Communication.ValidateServerCertificate>.FN,
											   serverInfo.ValidateServerCertificate );
				}

				if ( change == e_RegistrationChange.RegisterCompleted )
				{
					// Uses the web-services host when one is set; if WebServicesHostOrIpAddress is
					// null, the server host is used instead.
					var hostOrIp = serverInfo.WebServicesHostOrIpAddress ?? serverInfo.ServerHostOrIpAddress;
					OnSetServerAddress( hostOrIp );
				}

				// m_ConfigurationManager is set only when SetEnvironment found both a
				// configuration name and path, so without them registration results are not
				// persisted.
				if ( m_ConfigurationManager != null )
				{
					var configuration = m_ConfigurationManager.GetConfiguration( mk_Arguments.ms_ConfigurationName );

					// Updates in place the object loaded in SetEnvironment. Name takes the server
					// host, which matches how OnCreateAndRegisterConnection reads config.Name and
					// falls back to it for the web-services host. The next start therefore reuses
					// the registered Guid, ports and token.
					m_Arguments.ClientConfiguration.Guid = serverInfo.Guid;
					m_Arguments.ClientConfiguration.Port = serverInfo.ServerPort;
					m_Arguments.ClientConfiguration.WebservicesPort = serverInfo.WebServicesPort;
					m_Arguments.ClientConfiguration.WebservicesHost = serverInfo.WebServicesHostOrIpAddress;
					m_Arguments.ClientConfiguration.Name = serverInfo.ServerHostOrIpAddress;
					m_Arguments.ClientConfiguration.ValidateServerCertificate = serverInfo.ValidateServerCertificate;
					m_Arguments.ClientConfiguration.RegistrationToken = serverInfo.RegistrationToken;
					configuration.SetElement( mk_Arguments.ms_ConfigurationPath, m_Arguments );
					configuration.Write();
				}
			}
		}

		/////////////////////////////////////////////////////
		private void OnNewJobRecieved( object sender, NewJobArgs args )
		{
			// Only jobs that carry a JobId are reported; Status is appended only when present.
			if ( args.Arguments.TryGetValue( "JobId", out var jobId ) )
			{
				if ( args.Arguments.TryGetValue( "Status", out var status ) )
				{
					m_ClientLogManager.Notification( $"Job: {jobId} Status: {status}" );
				}
				else
				{
					m_ClientLogManager.Notification( $"Job: {jobId}" );
				}
			}
		}

		private void OnClientConnected( IClient client, IClientRegistration reg )
		{
			// Each (re)connect refreshes the stored server address from the registration's host.
			OnSetServerAddress( reg.HostOrIpAddress );
		}

		private void OnSetServerAddress( string serverAddress )
		{
			try
			{
				// A literal IP address is stored as given. A host name is resolved, preferring the
				// first non-IPv6 address and otherwise taking the first address. For example, a
				// name resolving to one IPv6 and one IPv4 address stores the IPv4 one, and a name
				// with only IPv6 addresses stores the first of those.
				if ( IPAddress.TryParse( serverAddress, out var ip ) ) //gültige IP wollen wir nicht ändern
				{
					m_Blackboard.CmpNSetValue( k_ClassPath<Local.Server.Address>.FN, serverAddress );
				}
				else //aber dns namen auflösen wollen wir schon
				{
					var hostEntry = Dns.GetHostEntry( serverAddress );
					var currAddress = hostEntry.AddressList.FirstOrDefault(
																 k =>
																	 k.AddressFamily != AddressFamily.InterNetworkV6 ) ??
									  hostEntry.AddressList.First();

					if ( currAddress != null )
					{
						m_Blackboard.CmpNSetValue( k_ClassPath<Local.Server.Address>.FN, currAddress.ToString() );
						m_Logger.Info( "Changed {path} to {value}",
									   k_ClassPath<Local.Server.Address>.FN,
									   currAddress );
					}
				}
			}
			catch ( Exception ex )
			{
				// Resolution failures, including First() on an empty address list, are logged at
				// Info level and leave the stored address unchanged.
				m_Logger.Info( ex, "Error setting address for {val}: {0}", serverAddress, ex.Message );
			}
		}

		/// <summary>
		/// Env description from config
		/// </summary>
		private IEnvironmentDescription SetEnvironment()
		{
			// With either value missing, m_Arguments stays as it was and the defaults below apply.
			if ( mk_Arguments.ms_ConfigurationName != null &&
				 mk_Arguments.ms_ConfigurationPath != null )
			{
				m_ConfigurationManager = m_SvLocator.GetConfigurationManager();
				m_Arguments = m_ConfigurationManager.GetElement<ClientComponentArguments>( mk_Arguments
																									  .
																									  ms_ConfigurationName,
																						   mk_Arguments
															   .ms_ConfigurationPath );
			}

			// These defaults guarantee a non-null ClientConfiguration, which
			// OnCreateAndRegisterConnection requires.
			if ( m_Arguments == null )
			{
				m_Arguments = new ClientComponentArguments();
			}

			if ( m_Arguments.ClientConfiguration == null )
			{
				m_Arguments.ClientConfiguration = new ClientConfiguration();
			}

			// Initialize discards this return value and calls the method only for its effect on
			// m_Arguments.
			return m_SvLocator.GetEnvironmentDescription();
		}

		/// ////////////////////////////////////////////////////////
		public void Initialize( IServiceLocator ak_SvLocator, //dependencies
								object ak_Arguments ) //parameters
		{
			mk_Arguments = (k_Arguments)ak_Arguments;
			m_SvLocator = ak_SvLocator;

			m_Logger = m_SvLocator.FindThrow<ILoggerFactory>().Create( "Dralevio.Longinus.Client.Net.Client" );

			// Must precede OnCreateAndRegisterConnection, which reads
			// m_Arguments.ClientConfiguration.
			SetEnvironment();

			m_ClientLogManager = m_SvLocator.FindThrow<ILogManager>();
			m_Blackboard = m_SvLocator.FindThrow<IBlackboardManager>();
			m_SessionBlackboard = m_Blackboard.Get( k_ClassPath<Local.Client.SessionEvents>.FN );
			m_Settings = m_SvLocator.FindThrow<ILocalSettings>();

			m_CommandStorage = new ClientStorageBase<IClientCommand>( 50 );
			m_EventStorage = new SessionEventStorage( m_SessionBlackboard, 100 );

			// The getter treats a missing or non-bool blackboard value as off, and changes
			// reported by the manager are written back to the same key through
			// MaintainenceModeFromSc.
			m_MaintenanceScreenManager = new MaintenanceScreenManager(
				() => m_Blackboard.TryGetValue( k_ClassPath<Local.Client.MaintenanceModeIsOn>.FN, out bool m ) && m,
				MaintainenceModeFromSc );

			m_MaintenanceScreenJobController =
				new MaintenanceScreenJobController( m_MaintenanceScreenManager, m_Logger );

			var env = ak_SvLocator.FindThrow<IProductEnvironmentDescription>();
			// Runs after the storages and maintenance controller exist, because the WsClient
			// constructor receives them.
			OnCreateAndRegisterConnection( env, m_Arguments.ClientConfiguration );

			// Dispose unregisters exactly these eight objects.
			ak_SvLocator.TryRegister( m_ClientConnection );
			ak_SvLocator.TryRegister( m_CommandStorage );
			ak_SvLocator.TryRegister( m_EventStorage );
			ak_SvLocator.TryRegister( m_ClientRegistration );
			ak_SvLocator.TryRegister( m_ClientRegistrator );
			ak_SvLocator.TryRegister( m_ClientCommandFactory );
			ak_SvLocator.TryRegister( m_MaintenanceScreenManager );
			ak_SvLocator.TryRegister( (IMaintenanceScreenJobController)m_MaintenanceScreenJobController );

			//change listener for masterpassword
			m_Blackboard.AddChangeHandler( k_ClassPath<StC.Security.MasterPassword>.FN,
										   e_BlackboardChangeType.Modify,
										   OnMasterPasswordChange );
			//change listener for validateCertificate
			m_Blackboard.AddChangeHandler( k_ClassPath<CtS.Communication.ValidateServerCertificate>.FN,
										   e_BlackboardChangeType.EndOfBatch,
										   OnValidateServerCertificateChange );
		}
		//////////////////////////////////////////////////////

		private void OnCreateAndRegisterConnection( IProductEnvironmentDescription env,
													ClientConfiguration config )
		{
			Requires.NotNull( env, "env" );
			Requires.NotNull( config, "clientconFigration" );

			// The web-services host falls back to the server name when the configuration has none.
			m_ClientRegistration = new ClientRegistration( m_Settings,
														   m_Blackboard,
														   config.Name,
														   config.Port,
														   config.ValidateServerCertificate,
														   config.WebservicesHost ?? config.Name,
														   config.WebservicesPort,
														   config.Guid,
														   config.RegistrationToken );

			var loggerFactory = m_SvLocator.FindThrow<ILoggerFactory>();
			m_ClientCommandFactory = new ClientCommandFactory( m_ClientRegistration,
															   loggerFactory,
															   m_SvLocator.FindThrow<ILocalSettings>(),
															   m_SvLocator.FindThrow<IScreenshotManager>() );

			// The WebSocket client gets the registration, job services, storages and command
			// factory. It is kept as m_ClientConnection and also handed to the registrator.
			var connection = new WsClient( loggerFactory, //
										   m_SvLocator,
										   m_ClientRegistration, //
										   m_SvLocator.FindThrow<IProxyClientJobCreator>(), //
										   m_SvLocator.FindThrow<IClientJobCreator>(), //
										   m_SvLocator.FindThrow<IClientJobManager>(), //
										   (IMaintenanceScreenJobController)
										   m_MaintenanceScreenJobController, //
										   m_CommandStorage,
										   m_EventStorage,
										   m_ClientCommandFactory );

			// The registrator receives the path of ClientDefReg.json in the product configuration
			// directory.
			m_ClientRegistrator = new ClientRegistrator(
				m_Blackboard,
				m_Settings,
				m_ClientRegistration,
				connection,
				CreateEnohumConfigInfo().Path );

			m_ClientConnection = connection;

			//registration success listener
			m_ClientRegistration.RegistrationChanged += OnRegistrationChange;
			// Job notifications go to the client log, and connect events refresh the server
			// address.
			m_ClientConnection.NewJobReceived += OnNewJobRecieved;
			m_ClientConnection.Connected += OnClientConnected;
		}

		public bool IsActive => m_IsActive;
		//active / deactive functions
		private void SetActivity( bool state )
		{
			m_IsActive = state;
		}

		/// <summary>
		/// Calling this again while active does nothing. The flag is set before Start, so if Start
		/// fails (surfacing through Wait as an AggregateException), IsActive still reads true.
		/// </summary>
		public void Activate()
		{
			if ( IsActive )
			{
				return;
			}

			SetActivity( true );
			m_ClientConnection.Start().Wait();
		}

		/// <summary>
		/// Calling this while inactive does nothing, and Wait blocks until the connection has
		/// stopped.
		/// </summary>
		public void Deactivate()
		{
			if ( IsActive == false )
			{
				return;
			}

			SetActivity( false );
			m_ClientConnection.Stop().Wait();
		}

		//service locator
		public object FindService( Type ak_Type )
		{
			// Only IClient resolves here; any other type yields null.
			if ( ak_Type == typeof( IClient ) )
			{
				return m_ClientConnection;
			}

			return null;
		}

		public void Dispose()
		{
			// Unregistering happens only while a locator is held, and the locator is cleared right
			// after.
			if ( m_SvLocator != null )
			{
				m_SvLocator.TryUnregister( m_ClientConnection );
				m_SvLocator.TryUnregister( m_CommandStorage );
				m_SvLocator.TryUnregister( m_EventStorage );
				m_SvLocator.TryUnregister( m_ClientRegistration );
				m_SvLocator.TryUnregister( m_ClientRegistrator );
				m_SvLocator.TryUnregister( m_ClientCommandFactory );
				m_SvLocator.TryUnregister( m_MaintenanceScreenManager );
				m_SvLocator.TryUnregister( (IMaintenanceScreenJobController)m_MaintenanceScreenJobController );
			}

			m_SvLocator = null;

			// Stops the connection before Cleanup disposes it.
			Deactivate();

			Cleanup();

			m_SessionBlackboard.SafeDispose();
			m_SessionBlackboard = null;

			m_MaintenanceScreenJobController.SafeDispose();
			m_MaintenanceScreenJobController = null;
			m_MaintenanceScreenManager.SafeDispose();
			m_MaintenanceScreenManager = null;

			m_ClientLogManager = null;
		}

		/// <summary>
		/// Event and blackboard handlers are detached before the registrator, connection and
		/// registration they belong to are disposed.
		/// </summary>
		private void Cleanup()
		{
			//listener removen
			m_Blackboard.RemoveChangeHandler( OnMasterPasswordChange ); //passwort
			m_Blackboard.RemoveChangeHandler( OnValidateServerCertificateChange );

			//das, was wir tatsächlich haben
			if ( m_ClientRegistration != null )
			{
				m_ClientRegistration.RegistrationChanged -= OnRegistrationChange;
			}

			m_ClientRegistrator.SafeDispose();
			m_ClientRegistrator = null;
			if ( m_ClientConnection != null )
			{
				m_ClientConnection.Connected -= OnClientConnected;
				m_ClientConnection.NewJobReceived -= OnNewJobRecieved;
			}

			m_ClientConnection.SafeDispose();
			m_ClientConnection = null;

			m_ClientRegistration.SafeDispose();
			m_ClientRegistration = null;
		}

		//client ordner in der config
		private dynamic CreateEnohumConfigInfo()
		{
			// Only the Path member is set, and it is the only member OnCreateAndRegisterConnection
			// reads.
			dynamic d = new ExpandoObject();
			d.Path = Path.Combine( m_SvLocator.FindThrow<IProductEnvironmentDescription>()
											  .ProductConfigDirectory,
								   "ClientDefReg.json" );
			return d;
		}

		private void MaintainenceModeFromSc( bool isActive )
		{
			// Sets the blackboard flag that the maintenance manager's getter in Initialize reads
			// back.
			m_Blackboard.SetValue( k_ClassPath<Local.Client.MaintenanceModeIsOn>.FN, isActive );
		}

		/////////////////////////////////////////////////////////////////////

		private ILogger m_Logger;
		/// <summary>
		/// Created by OnCreateAndRegisterConnection; exposed through FindService and the locator,
		/// and disposed in Cleanup.
		/// </summary>
		private IClient m_ClientConnection;

		private k_Arguments mk_Arguments;
		private IServiceLocator m_SvLocator;

		private IBlackboardManager m_Blackboard;
		private IBlackboard m_SessionBlackboard;
		private ILocalSettings m_Settings;
		private IConfigurationManager m_ConfigurationManager;

		/// <summary>
		/// Loaded from configuration or defaulted in SetEnvironment, then changed and written back
		/// by OnRegistrationChange.
		/// </summary>
		private ClientComponentArguments m_Arguments;

		private IClientRegistration m_ClientRegistration;
		private IClientRegistrator m_ClientRegistrator;
		private ClientStorageBase<IClientCommand> m_CommandStorage;
		private SessionEventStorage m_EventStorage;
		private Dralevio.Longinus.Client.ILogManager m_ClientLogManager;
		private IClientCommandFactory m_ClientCommandFactory;
		private IMaintenanceScreenManager m_MaintenanceScreenManager;
		private MaintenanceScreenJobController m_MaintenanceScreenJobController;

		//active/deactive flag
		private bool m_IsActive = false;
	}
}
