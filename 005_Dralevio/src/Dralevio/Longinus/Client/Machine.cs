/*
 * Acts as the client's service locator and runs its lifecycle around server registration.
 * FindService searches, in order, the global service table, the machine's own table, the logger
 * factory, the event broker and then each active component of the component loader. A registration
 * change either starts communication and activates the "first" and "middle" component sets on a
 * pool thread, then raises Registered, or stops communication. StopAsync sends a final session
 * event, waits briefly for the session storage to drain, stops the client logic, activates the
 * "last" set and clears the shared fields. Static and private helpers prepare the config file and
 * environment variables, and keep the VNC port, availability and password on the blackboard fresh.
 */
#region using directives

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Common.LogMessages;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Vnc;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Blackboard;
using Dralevio.Configuration.ConfigFile;
using Blackboard = Dralevio.Longinus.Common.Blackboard;

#endregion

namespace Dralevio.Longinus.Client
{
	/// <summary/>
	public partial class Machine : IServiceLocator
	{
		#region Class data
		private readonly ILogger m_Logger;
		private IComponentLoader m_ComponentLoader;
		private readonly IGlobalServiceTable m_GlobalServiceTable;
		private readonly IGlobalServiceTable m_OwnServiceTable;
		private IEventBroker m_EventBroker;
		private readonly ILoggerFactory m_LoggerFactory;
		private ISessionInformation m_sessionInfo;
		private IClientLogic m_ClientLogic;
		private ClientStorageBase<IClientCommand> m_ClientStorage;
		private IClientRegistration m_ClientRegistration;
		private SessionEventStorage m_SessionStorage;
		private IMessageLog m_MessageLog;
		private readonly string m_AppCommonDataDirectory;
		private string m_VncPassword;
		private readonly Func<bool> m_VncAvailableResolver;
		private IProductEnvironmentDescription m_EnvironmentDescription;
		private Action<Machine, ServerInfo> m_Registered;
		private Action<Machine> m_Unregistered;
		/// <summary>
		/// Taken only in ActivateClientCommunicationForServer, so overlapping RegistrationSucceeded
		/// notifications, each run on the thread pool, activate the component sets one at a time.
		/// </summary>
		private readonly object m_RegistrationSyncRoot = new object();
		#endregion

		#region Constructors
		/// <summary/>
		public Machine(ILoggerFactory loggerFactory, IGlobalServiceTable globalServiceTable, string appCommonDataDirectory, Func<bool> vncAvailableResolver)
		{
			// Only these two arguments are checked; appCommonDataDirectory and
			// vncAvailableResolver are stored as given.
			Requires.NotNull(globalServiceTable, nameof(globalServiceTable));
			Requires.NotNull(loggerFactory, nameof(loggerFactory));

			m_GlobalServiceTable = globalServiceTable;
			m_LoggerFactory = loggerFactory;
			m_Logger = loggerFactory.Create(GetType().FullName);

			m_AppCommonDataDirectory = appCommonDataDirectory;
			m_VncAvailableResolver = vncAvailableResolver;

			// The own table registers itself as IGlobalServiceTable, so a lookup of that type
			// through it finds this table.
			m_OwnServiceTable = new k_GlobalServiceTable();
			m_OwnServiceTable.Register<IGlobalServiceTable>(m_OwnServiceTable);

			// The broker lives as long as the machine: StopAsync does not clear it, and
			// FindService returns it for IEventBroker when neither table supplies one.
			m_EventBroker = new k_EventBroker();
		}
		#endregion

		#region EnvironmentDescription
		/// <summary/>
		public IProductEnvironmentDescription EnvironmentDescription
		{
			get 
			{
				return m_EnvironmentDescription;
			}
		}
		/// <summary/>
		internal void SetEnvironmentDescription(IProductEnvironmentDescription environmentDescription)
		{
			m_EnvironmentDescription = environmentDescription;
		}
		#endregion

		#region Register
		/// <summary>
		/// The accessors use a compare-exchange loop so concurrent subscribe and unsubscribe calls
		/// do not lose handlers: if another thread swapped the delegate between the read and the
		/// exchange, CompareExchange returns that newer value and the loop recombines with it.
		/// </summary>
		public event Action<Machine, ServerInfo> Registered
		{
			add
			{
				Action<Machine, ServerInfo> handlers = m_Registered;
				Action<Machine, ServerInfo> orgValue;

				do
				{
					orgValue = handlers;
					Action<Machine, ServerInfo> newValue = (Action<Machine, ServerInfo>)Delegate.Combine(orgValue, value);
					handlers = Interlocked.CompareExchange(ref m_Registered, newValue, orgValue);
				} while (handlers != orgValue);
			}
			remove
			{
				Action<Machine, ServerInfo> handlers = m_Registered;
				Action<Machine, ServerInfo> orgValue;

				do
				{
					orgValue = handlers;
					Action<Machine, ServerInfo> newValue = (Action<Machine, ServerInfo>)Delegate.Remove(orgValue, value);
					handlers = Interlocked.CompareExchange(ref m_Registered, newValue, orgValue);
				} while (handlers != orgValue);
			}
		}
		/// <summary>
		/// Uses the same lock-free compare-exchange pattern as Registered.
		/// </summary>
		public event Action<Machine> Unregistered
		{
			add
			{
				Action<Machine> handlers = m_Unregistered;
				Action<Machine> orgValue;

				do
				{
					orgValue = handlers;
					Action<Machine> newValue = (Action<Machine>)Delegate.Combine(orgValue, value);
					handlers = Interlocked.CompareExchange(ref m_Unregistered, newValue, orgValue);
				} while (handlers != orgValue);
			}
			remove
			{
				Action<Machine> handlers = m_Unregistered;
				Action<Machine> orgValue;

				do
				{
					orgValue = handlers;
					Action<Machine> newValue = (Action<Machine>)Delegate.Remove(orgValue, value);
					handlers = Interlocked.CompareExchange(ref m_Unregistered, newValue, orgValue);
				} while (handlers != orgValue);
			}
		}
		#endregion

		/// <summary/>
		public bool TryGetClientIpV6Address(out IPAddress ipV6Address)
		{
			ipV6Address = null;

			// No DNS lookup is made unless a registration object exists and reports itself
			// registered.
			if
			(
				(m_ClientRegistration == null) 
				||
				(!m_ClientRegistration.IsRegistered)
			)
			{
				return false;
			}

			// Resolves the registration's host; exceptions from this lookup are not caught here.
			IPAddress[] addresses = Dns.GetHostAddresses(m_ClientRegistration.HostOrIpAddress);

			foreach(IPAddress addr in addresses)
			{
				// Only IPv6 addresses are tried, in the order DNS returned them, and the first one
				// that accepts a TCP connection on the registration port is returned; failed
				// connects are swallowed and the next address is tried.
				if(addr.AddressFamily == AddressFamily.InterNetworkV6)
				{
					Socket socket = new Socket(addr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
					try
					{
						socket.Connect(addr, m_ClientRegistration.Port);
						ipV6Address = addr;
						break;
					}
					catch(Exception)
					{
						socket.Close();
					}
					finally
					{
						socket.Dispose();
					}
				}
			}

			// False when no IPv6 address was resolved or none accepted a connection.
			return ipV6Address != null;
		}

		/// <summary/>
		public void LogMessage(e_LogMessageType logType, e_LogLevel level, string text, System.Collections.Generic.Dictionary<string, string> parameters)
		{
			// Does nothing when the message log is null, for example after StopAsync has cleared
			// it; the log type is passed on as its short value.
			m_MessageLog?.Write((short)logType, level, string.Empty, text, parameters);
		}

		/// <summary/>
		public void SendSystemEvent(string source, e_SystemActivityEvent activityEvent)
		{
			m_sessionInfo?.SendSystemEvent(source, activityEvent);
		}

		/// <summary/>
		public void SendUserEvent(string userName, e_SystemActivityEvent userEvent)
		{
			// The event is dropped only when a registration exists and is not registered; with no
			// registration object it still goes to the session information, if any.
			if((m_ClientRegistration != null) && (!m_ClientRegistration.IsRegistered))
			{
				return;
			}

			m_sessionInfo?.SendUserEvent(userName, userEvent);
		}

		/// <summary/>
		public async Task StopAsync(bool WindowsIsShuttingDown)
		{
			// Returns early when there is no component loader, which also makes a second call a
			// no-op because the finally block clears it.
			if(m_ComponentLoader == null)
				return;

			try
			{
				// Deregister file system watching
				// -------------------------------------------------------------
				if(!WindowsIsShuttingDown && TryFind<IAppTracker>(out IAppTracker appTracker))
				{
					appTracker.ApplicationConfiguredFeaturesChanged -= OnApplicationConfiguredFeaturesChanged; 
					appTracker.ApplicationConfigurationChanged -= OnApplicationConfigurationChanged;
				}


				if(m_ClientLogic != null)
				{
					// The event log listener is stopped only while registered.
					if(m_ClientRegistration.IsRegistered && TryFind(out IOperationSystemEventLogListener eventLogListener))
					{
						eventLogListener.Stop();
					}

					if(WindowsIsShuttingDown)
					{
						// On shutdown the client logic is stopped first, then WindowsShutDown is
						// sent and the session storage is polled up to 10 times at 200 ms, so at
						// most about 2 seconds are spent waiting.
						m_ClientLogic.Stop();

						m_Logger.Debug("All event queues ended.");
						m_sessionInfo.SendSystemEvent(string.Empty, e_SystemActivityEvent.WindowsShutDown);

						for(int idxRetry = 10; !m_SessionStorage.IsEmpty && idxRetry > 0; idxRetry--)
						{
							await Task.Delay(200);
						}
					}
					else
					{
						// This is a butt-ugly solution, but the only one that works reliably for now.
						// As we have no confirmation event on the server side whether it has received
						// and processed this event, wait for a short timespan.
						//
						// See also #14347
						{
							// On a normal stop MachineDeactivated is queued before the client
							// logic stops, and the wait is at most 3 × 500 ms = 1.5 seconds.
							await m_SessionStorage.Enqueue(new k_SessionEventInfo(string.Empty, e_SystemActivityEvent.MachineDeactivated));

							// Retry 3 times
							for(int idxRetry = 3; !m_SessionStorage.IsEmpty && idxRetry > 0; idxRetry--)
							{
								await Task.Delay(500);
							}
						}

						m_ClientLogic.Stop();

						m_Logger.Debug("All event queues ended.");
					}

					m_Logger.Debug("Sending deactivation event.");
				}

				LogMessage(e_LogMessageType.OperationSystemCS, e_LogLevel.Info, "SKLauncher is stopped.", null);

				if(!WindowsIsShuttingDown && m_ClientRegistration != null)
				{
					m_ClientRegistration.RegistrationChanged -= OnClientRegistrationChanged;
				}

				// The "last" set is activated after everything else has been torn down; "first"
				// and "middle" are activated on registration.
				m_ComponentLoader.ActivateSet("last");
			}
			catch(Exception x)
			{
				// Any failure is logged and not rethrown, so the finally block still runs.
				m_Logger.Error(x, "Error stopping component loader. {0}", x.Message);
			}
			finally
			{
				// Clearing these makes FindService stop searching components and turns LogMessage
				// and SendSystemEvent into no-ops; the service tables and event broker are kept.
				m_ComponentLoader = null;
				m_ClientLogic = null;
				m_ClientStorage = null;
				m_ClientRegistration = null;
				m_SessionStorage = null;
				m_MessageLog = null;
				m_sessionInfo = null;
			}
		}
		#region IServiceLocator Members

		/// <summary/>
		public object FindService(Type serviceType)
		{
			// Order matters: a type registered in both tables resolves from the global table, and
			// components are asked only when no earlier source answers.
			object service = m_GlobalServiceTable.FindService(serviceType);
			if(service != null)
				return service;

			service = m_OwnServiceTable.FindService(serviceType);
			if(service != null)
				return service;

			if(serviceType == typeof(ILoggerFactory))
				return m_LoggerFactory;

			if(serviceType == typeof(IEventBroker))
				return m_EventBroker;

			// Before the loader is set, or after StopAsync, only the two tables, the logger
			// factory and the event broker are searched.
			if(m_ComponentLoader == null)
			{
				return null;
			}
			foreach(IComponent component in m_ComponentLoader.ActiveComponents)
			{
				service = component.FindService(serviceType);
				if(service != null)
					return service;
			}
			return null;
		}

		#endregion


		#region Helper methods

		/// <summary>
		/// Returns true if the service exists.
		/// </summary>
		private bool TryFind<TService>(out TService service)
			where TService : class
		{
			return IServiceLocatorExt.TryFind<TService>(this, out service);
		}

		/// <summary>
		/// Helps to enforce to exists.
		/// </summary>
		private TService FindThrow<TService>()
			where TService : class
		{
			return IServiceLocatorExt.FindThrow<TService>(this);
		}


		/// <summary/>
		private void OnClientRegistrationChanged(IClientRegistration sender, e_RegistrationChange change)
		{
			ServerInfo info;
			// LostConnectionWithServer, RegistrationExpired and RegisteredWithOtherServer are
			// deliberately left without action.
			switch(change)
			{
				case e_RegistrationChange.RegistrationSucceeded:
					info = m_ClientRegistration.GetRegistrationData();
					// Communication is started synchronously on the notifying thread; activation
					// then runs on the thread pool without being awaited.
					StartClientCommunicationForServer(info);
					_ = Task.Run(() => ActivateClientCommunicationForServer(info));
					break;
				case e_RegistrationChange.Unregistered:
					_ = Task.Run(() => StopClientCommunicationForServer());
					break;
				case e_RegistrationChange.LostConnectionWithServer:
				case e_RegistrationChange.RegistrationExpired:
				case e_RegistrationChange.RegisteredWithOtherServer:
					break;
			}
		}

		/// <summary/>
		private void ActivateClientCommunicationForServer(ServerInfo info)
		{
			lock(m_RegistrationSyncRoot)
			{
				m_Logger.Debug("Activating component {0}...", k_ClassPath<Local.MachineInfo.Id>.FN);
				try
				{
					// "first" is activated before "middle"; an exception in either is logged, and
					// the rest of the block is skipped.
					m_ComponentLoader.ActivateSet("first");
					m_ComponentLoader.ActivateSet("middle");

					OnApplicationConfiguredFeaturesChanged();

					// The registration state is read again here, because the pool task can run
					// some time after the notification arrived.
					if(m_ClientRegistration.IsRegistered)
					{
						CommandStorageExtensions.UpdateAppListAsync(m_ClientStorage, this);
						m_Logger.Info("Sent UpdateAppList.");
					}
				}
				catch(Exception x)
				{
					m_Logger.Error(x, "Failed to activate component when registered with server..." + x.Message);
				}

				m_Logger.Debug("Finished activating component...");
			}
			// Raised outside the lock and on the pool thread, even when activation failed.
			m_Registered?.Invoke(this, info);
		}
		#endregion

		#region OnApplicationConfigurationChanged

		/// <summary>
		/// This is called when something in the application configuration changed.
		/// </summary>
		private void OnApplicationConfigurationChanged(IAppTracker sender, EventArgs<string, string, string> arg)
		{
			string newValue = arg.Value1;
			// Nothing to do for now as of 2017-03-24
		}
		#endregion

		#region OnApplicationConfiguredFeaturesChanged
		/// <summary>
		/// This is called when a change in the features of the config file is detected.
		/// </summary>
		private void OnApplicationConfiguredFeaturesChanged(IAppTracker sender, EventArgs<string, ClientProductFeatures> arg)
		{
			// A change in configured features resends the app list only while registered.
			if(m_ClientRegistration.IsRegistered)
			{
				CommandStorageExtensions.UpdateAppListAsync(m_ClientStorage, this);
			}
		}
		#endregion

		#region SetVncPassword method
		private static void CreateMachineSerial(string configFileName)
		{
			// Seeds a new config file with a fresh GUID in "D" form (hyphenated hex);
			// Encoding.UTF8 makes WriteAllText prepend a byte order mark.
			File.WriteAllText(configFileName, Guid.NewGuid().ToString("D"), Encoding.UTF8);
		}

		/// <summary/>
		public static IConfigFileSource CreateConfigSource(string as_FullConfigFileName)
		{
			// The file is created only when missing, and an existing file is left unchanged.
			if(!File.Exists(as_FullConfigFileName))
				CreateMachineSerial(as_FullConfigFileName);

			// The reader's UTF8Encoding(false, true) emits no byte order mark and throws on
			// invalid byte sequences.
			return new k_ConfigFileSource(as_FullConfigFileName, 5, "Configuration", new UTF8Encoding(false, true));
		}

		/// <summary>
		/// The three variables are added only when absent, but the user variables are always
		/// overwritten. With common application data at C:\ProgramData, PROGRAMDATA_MS and
		/// PROGRAMDATA both become C:\ProgramData\MachineSerial, and PROGRAMDATA_LOC becomes
		/// C:\ProgramData\Location.
		/// </summary>
		private static void FixEnvVariables(IProductEnvironmentDescription productEnvironment)
		{
			string machineSerialPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MachineSerial");
			string location = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Location");
			// machine serial directory
			if(productEnvironment.GetEnvironmentVariable("PROGRAMDATA_MS") == null)
				productEnvironment.AddEnvironmentVariable("PROGRAMDATA_MS", machineSerialPath);

			// location directory
			if(productEnvironment.GetEnvironmentVariable("PROGRAMDATA_LOC") == null)
				productEnvironment.AddEnvironmentVariable("PROGRAMDATA_LOC", location);

			if(productEnvironment.GetEnvironmentVariable("PROGRAMDATA") == null)
				productEnvironment.AddEnvironmentVariable("PROGRAMDATA", machineSerialPath);

			productEnvironment.SetUserVariable("PROGRAMDATA_MS", machineSerialPath);
			productEnvironment.SetUserVariable("PROGRAMDATA_LOC", location);
			productEnvironment.SetUserVariable("PROGRAMDATA", machineSerialPath);
		}

		/// <summary>
		/// INSTALLDIR is set only when the blackboard has the item and its value is a string;
		/// otherwise nothing changes.
		/// </summary>
		private static void FixInstallPath(IProductEnvironmentDescription productEnvironment, IBlackboardManager blackboard)
		{
			if(blackboard.TryGetItem("INSTALLDIR", out r_Expirable expirable))
			{
				if(expirable.Value is string installDir)
				{
					productEnvironment.SetUserVariable("INSTALLDIR", installDir);
				}
			}
		}

		/// <summary/>
		private void SetVncPort(IBlackboardManager blackboard, out string vncPassword)
		{
			// The password stays empty if anything throws before GetVncPassword returns.
			vncPassword = string.Empty;

			try
			{
				vncPassword = GetVncPassword(blackboard);

				int storedVncPort;
				TimeSpan timeSinceLastChange;
				bool hasStoredPort = blackboard.TryGetItem(k_ClassPath<CtS.VNC.Server.Port>.FN, out storedVncPort, out DateTime updated);

				// The port search starts from the stored port, or from 5900 when no port is
				// stored.
				int nextUnusedPort = PortHelper.GetNextUnusedTcpPort(hasStoredPort ? storedVncPort : 5900, 100);

				timeSinceLastChange = DateTime.UtcNow - updated;
				// The port is rewritten when none is stored, when the stored port is no longer the
				// next unused one (stored 5900, helper returns 5901, so 5901 is written), or when
				// the entry is more than 120 days old.
				if(!hasStoredPort || storedVncPort != nextUnusedPort || timeSinceLastChange.TotalDays > 120)
				{
					storedVncPort = nextUnusedPort;
					m_Logger.Debug("Setting " + k_ClassPath<CtS.VNC.Server.Port>.FN + " to " + nextUnusedPort + ".");
					blackboard.SetValue(k_ClassPath<CtS.VNC.Server.Port>.FN, storedVncPort);
				}

				bool isVncAvailable = m_VncAvailableResolver();
				bool wasAvailable;
				// Availability follows the same rule: it is written when missing, older than 120
				// days, or different from what the resolver now reports.
				if
				(
					!blackboard.TryGetItem(k_ClassPath<CtS.VNC.Server.Available>.FN, out wasAvailable, out updated)
					||
					((timeSinceLastChange = (DateTime.UtcNow - updated)).TotalDays > 120) 
					||
					wasAvailable != isVncAvailable
				)
				{
					m_Logger.Debug("Setting " + k_ClassPath<CtS.VNC.Server.Available>.FN + " to " + isVncAvailable + ".");
					blackboard.SetValue(k_ClassPath<CtS.VNC.Server.Available>.FN, isVncAvailable);
				}

				// The server version is only logged; it does not affect the VNC values.
				if(blackboard.TryGetValue(k_ClassPath<StC.Server.Version>.FN, out Version serverVersion))
				{
					m_Logger.Info("Launcher has connected to server " + serverVersion?.ToString());
				}

				m_Logger.Info("VNC server availability is \"{0}\".", isVncAvailable);
			}
			catch(Exception x)
			{
				// Errors go to both the logger and the message log; the blackboard keeps whatever
				// was written before the failure.
				m_Logger.Error(x, "Setting VNC data failed.");
				LogMessage(e_LogMessageType.Exception, e_LogLevel.Error, "Setting VNC data failed: "+x.Message, null);
			}
		}

		private string GetVncPassword(IBlackboardManager blackboard)
		{
			string vncPassword;
			DateTime updated;

			// A new password is generated when none is stored or the stored one is more than 120
			// days old. Because it is stored with a 180-day lifetime, it is replaced well before
			// the item expires.
			if(!blackboard.TryGetItem(k_ClassPath<CtS.VNC.Server.Password>.FN, out vncPassword, out updated) || (DateTime.UtcNow - updated).TotalDays > 120)
			{
				vncPassword = VncTools.GeneratePassword(8);

				m_Logger.Debug("Setting " + k_ClassPath<CtS.VNC.Server.Password>.FN + ".");
				blackboard.SetItem(k_ClassPath<CtS.VNC.Server.Password>.FN, vncPassword, TimeSpan.FromDays(180)); //half a year
			}
			return vncPassword;
		}

		#endregion

	}
}
