using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

using WebDav;

using Microsoft;

using Dralevio.Common;
using Dralevio.Collections.SpecializedT;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Common.Blackboard;

#region Class WebDavConfig

/// <summary>Server folder and WebDAV access configuration.</summary>
internal sealed class WebDavConfig
{

	#region Fields

	/// <summary>Logger.</summary>
	private static ILogger s_Log = null;

	/// <summary>Blackboard object.</summary>
	private IBlackboardManager m_Blackboard;

	/// <summary>Validate server certificates.</summary>
	private readonly Boolean m_Secure;

	/// <summary>Base for the user name.</summary>
	private string m_UserNameBase = null;

	/// <summary>Server folder url (currently set).</summary>
	private string m_ServerFolderUrl = null;

	/// <summary>Shift for sync time (from).</summary>
	private int m_SyncTimeShiftFrom = 0;

	/// <summary>Shift for sync time (to).</summary>
	private int m_SyncTimeShiftTo = 0;

	/// <summary>Calls when server config changed.</summary>
	private List<Action> m_ConfigHandlers = new List<Action>();

	/// <summary>Calls when server folder changed.</summary>
	private List<Action> m_UrlHandlers = new List<Action>();

	/// <summary>Whether the server folder url may be updated automatically.</summary>
	private Boolean m_AutoCheckSettings = true;

	#endregion

	#region Constructor

	/// <summary>Static constructor.</summary>
	static WebDavConfig()
	{
		s_Log = LoggerFactory.Default.Create(nameof(WebDavConfig));
	}

	/// <summary>Constructor.</summary>
	/// <param name="p_Blackboard">Blackboard object.</param>
	/// <param name="p_ServerFolderUrl">Server folder url (used if set).</param>
	/// <param name="p_ServerAddress">Server address (host name).</param>
	/// <param name="p_ServerPort">Server port.</param>
	/// <param name="b_Secure">Validate server certificates.</param>
	/// <param name="p_UserNameBase">Base for the user name.</param>
	public WebDavConfig(IBlackboardManager p_Blackboard, String p_ServerFolderUrl, String p_ServerAddress, Int32 p_ServerPort,
		Boolean b_Secure, String p_UserNameBase)
	{
		// Required.
		Requires.NotNull<IBlackboardManager>(p_Blackboard, "Blackboard object cannot be null.");
		Requires.NotNullOrEmpty(p_ServerAddress, "XML config base cannot be null or empty.");
		Requires.NotNullOrEmpty(p_UserNameBase, "Shell script folder cannot be null or empty.");

		// Remember.
		m_UserNameBase = p_UserNameBase;
		m_Blackboard = p_Blackboard;
		m_Secure = b_Secure;

		// Update server data.
		this.UpdateServerData(p_ServerFolderUrl, p_ServerAddress, p_ServerPort);

		// Read sync time shift.
		this.UpdateSyncTimeShift();

		// Blackboard.
		p_Blackboard.AddChangeHandler(
			k_ClassPath<StC.ContentManagement.FileSyncDownloadFromSec>.FN, e_BlackboardChangeType.Added | e_BlackboardChangeType.Changed | e_BlackboardChangeType.Removed,
			this.OnServerConfigUpdatedMethod);
		p_Blackboard.AddChangeHandler(
			k_ClassPath<StC.ContentManagement.FileSyncDownloadToSec>.FN, e_BlackboardChangeType.Added | e_BlackboardChangeType.Changed | e_BlackboardChangeType.Removed,
			this.OnServerConfigUpdatedMethod);
	}

	#endregion

	#region Methods

	/// <summary>Returns the user name.</summary>
	/// <returns>User name.</returns>
	public String GetUserName()
	{
		return m_UserNameBase + "-client";
	}

	/// <summary>Returns the server folder url.</summary>
	/// <returns>Server folder url.</returns>
	public String GetBaseUrl()
	{
		return m_ServerFolderUrl;
	}

	/// <summary>Return peer id.</summary>
	/// <returns>Peer id.</returns>
	public String GetPeerId()
	{
		String s_PeerId = null;
		m_Blackboard.TryGetValue<String>(k_ClassPath<CtS.TorrentManager.PeerId>.FN, out s_PeerId);
		return s_PeerId;
	}

	/// <summary>Return download time window.</summary>
	/// <returns>Download time window.</returns>
	public TimeWindow GetSyncWindow()
	{
		return new TimeWindow(m_SyncTimeShiftFrom, m_SyncTimeShiftTo);
	}

	/// <summary>Returns <see cref="WebDavClient"/> for the server folder url.</summary>
	/// <returns><see cref="WebDavClient"/> instance.</returns>
	public WebDavClient CreateClient()
	{
		// Use server folder url.
		return this.CreateClient(this.GetBaseUrl());
	}

	/// <summary>Returns <see cref="WebDavClient"/> for specific <paramref name="p_Url"/>.</summary>
	/// <param name="p_Url">Server folder address.</param>
	/// <returns><see cref="WebDavClient"/> instance.</returns>
	public WebDavClient CreateClient(String p_Url)
	{
		// Fix URL.
		p_Url = p_Url.EnsureEnds(Path.AltDirectorySeparatorChar);

		// Credentials & Encoded Credentials.
		var s_Credentials = new NetworkCredential(this.GetUserName(), this.GetPeerId());
		var s_CredentialsString = s_Credentials.UserName + ":" + s_Credentials.Password;
		var s_Authorization = "Basic " + Convert.ToBase64String(Encoding.GetEncoding("UTF-8").GetBytes(s_CredentialsString));

		// Create handler.
		var s_HttpHandler = new HttpClientHandler()
		{
			AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
			PreAuthenticate = true,
			UseDefaultCredentials = false,
		};
		if (!m_Secure)
			s_HttpHandler.ServerCertificateCustomValidationCallback = (v, w, x, y) => true;

		// Returns client.
		return new WebDavClient(new HttpClient(s_HttpHandler, true)
		{
			BaseAddress = new Uri(p_Url),
			DefaultRequestHeaders = {
				{ "Authorization", s_Authorization },
				{ "Depth", "1" },
			},
		});
	}

	/// <summary>Sets the server folder url explicitly (disables automatic updates).</summary>
	/// <param name="p_Url">Server folder url.</param>
	public void SetBaseUrl(String p_Url)
	{
		if (String.IsNullOrEmpty(p_Url))
			throw new ArgumentException("Server folder url cannot be null or empty.");
		m_ServerFolderUrl = p_Url;
		m_AutoCheckSettings = false;
	}

	/// <summary>Unregister from blackboard changes.</summary>
	public void UnregisterHandlers()
	{
		m_Blackboard.RemoveChangeHandler(this.OnServerConfigUpdatedMethod);
		m_Blackboard.RemoveChangeHandler(this.OnServerConfigUpdatedMethod);
	}

	/// <summary>Read sync time shift from blackboard.</summary>
	private void UpdateSyncTimeShift()
	{
		if (!m_Blackboard.TryGetValue<Int32>(k_ClassPath<StC.ContentManagement.FileSyncDownloadFromSec>.FN, out m_SyncTimeShiftFrom) ||
			!m_Blackboard.TryGetValue<Int32>(k_ClassPath<StC.ContentManagement.FileSyncDownloadToSec>.FN, out m_SyncTimeShiftTo))
		{
			// Resets values.
			m_SyncTimeShiftTo = m_SyncTimeShiftFrom = 0;
		}
	}

	/// <summary>Gets called when a sync time value changed on the blackboard.</summary>
	/// <param name="p_BlackboardId">Blackboard id.</param>
	/// <param name="p_Prefix">Path the handler is registered for.</param>
	/// <param name="p_Flags">Flags.</param>
	/// <param name="p_Key">Key.</param>
	/// <param name="p_OldValue">Old value.</param>
	/// <param name="p_NewValue">New value.</param>
	private void OnServerConfigUpdatedMethod(
		Int32 p_BlackboardId,
		String p_Prefix,
		e_BlackboardChangeType p_Flags,
		String p_Key,
		r_Expirable? p_OldValue,
		r_Expirable? p_NewValue)
	{
		// Lock and try.
		lock (m_ConfigHandlers)
		{
			// Remember sync time.
			var s_SyncTimeShiftFrom = m_SyncTimeShiftFrom;
			var s_SyncTimeShiftTo = m_SyncTimeShiftTo;

			// Update sync time.
			this.UpdateSyncTimeShift();

			// Is there a change?
			if (m_SyncTimeShiftFrom == s_SyncTimeShiftFrom &&
				m_SyncTimeShiftTo == s_SyncTimeShiftTo)
				return;

			// Call handlers.
			for (var i = 0; i < m_ConfigHandlers.Count; i++)
				m_ConfigHandlers[i].Invoke();
		}
	}

	/// <summary>Update server data.</summary>
	/// <param name="p_ServerFolderUrl">Server folder url (used if set).</param>
	/// <param name="p_ServerAddress">Server address – this is the actual server's address (domain or IP-v4).</param>
	/// <param name="p_ServerPort">Server port.</param>
	private void UpdateServerData(String p_ServerFolderUrl, String p_ServerAddress, Int32 p_ServerPort)
	{
		// Remember server folder.
		m_ServerFolderUrl = p_ServerFolderUrl;

		// Is a server folder url set?
		if (!String.IsNullOrWhiteSpace(m_ServerFolderUrl))
		{
			m_ServerFolderUrl = m_ServerFolderUrl.EnsureEnds(Path.AltDirectorySeparatorChar);
			s_Log.Info("Configured storage folder (as URI): {0}", m_ServerFolderUrl);
			return;
		}

		var s_UriBuilder = new UriBuilder(Uri.UriSchemeHttps, p_ServerAddress, p_ServerPort, "/Longinus/Client/");
		m_ServerFolderUrl = s_UriBuilder.ToString().EnsureEnds(Path.AltDirectorySeparatorChar);
		s_Log.Info("Configured storage fodler (as host name): {0}", m_ServerFolderUrl);
	}

	/// <summary>Updates the server folder url unless it was set explicitly.</summary>
	/// <param name="p_FolderAddress">Server folder url.</param>
	public void UpdateBaseUrl(String p_FolderAddress)
	{
		if (!m_AutoCheckSettings)
			return;
		lock (this.m_UrlHandlers)
			if (!String.IsNullOrWhiteSpace(p_FolderAddress) && p_FolderAddress != m_ServerFolderUrl)
			{
				// Set folder name.
				m_ServerFolderUrl = p_FolderAddress;

				// Call handlers.
				for (var i = 0; i < m_UrlHandlers.Count; i++)
					m_UrlHandlers[i].Invoke();
			}
	}

	/// <summary>Register for server config changed events.</summary>
	/// <param name="p_Handler">Handler to call (must be quick).</param>
	public void AddChangeListener(Action p_Handler)
	{
		lock (m_ConfigHandlers) m_ConfigHandlers.Add(p_Handler);
	}

	/// <summary>Unregister from server config changed events.</summary>
	/// <param name="p_Handler">Current handler.</param>
	public void RemoveChangeListener(Action p_Handler)
	{
		lock (m_ConfigHandlers) m_ConfigHandlers.Remove(p_Handler);
	}

	/// <summary>Register for server folder changed events.</summary>
	/// <param name="p_Handler">Handler to call (must be quick).</param>
	public void AddUrlListener(Action p_Handler)
	{
		lock (m_UrlHandlers) m_UrlHandlers.Add(p_Handler);
	}

	/// <summary>Unregister from server folder changed events.</summary>
	/// <param name="p_Handler">Current handler.</param>
	public void RemoveUrlListener(Action p_Handler)
	{
		lock (m_UrlHandlers) m_UrlHandlers.Remove(p_Handler);
	}

	/// <summary>Replace weird characters.</summary>
	/// <param name="p_String">String.</param>
	/// <returns>Replaced string.</returns>
	public static String NormalizePath(String p_String)
	{
		// Null?
		if (p_String == null)
			return null;

		// Replace weird characters.
		return p_String
			.Replace("¤", "ä").Replace("Ô", "ö").Replace("º", "ü")
			.Replace("ô√§", "Ä").Replace("ô√í", "Ö");
	}

	#endregion

	#region Class TimeWindow

	/// <summary>Daily download time window.</summary>
	public sealed class TimeWindow
	{
		#region Fields

		/// <summary>From (seconds since midnight).</summary>
		private readonly Int32 m_From;

		/// <summary>To (seconds since midnight).</summary>
		private readonly Int32 m_To;

		/// <summary>Time of creation.</summary>
		private DateTime m_Now;

		/// <summary>Empty value with a quick check for content.</summary>
		public static TimeWindow Empty = new TimeWindow(0, 0);

		#endregion

		#region Constructor

		/// <summary>Constructor.</summary>
		/// <param name="p_From">From (seconds since midnight).</param>
		/// <param name="p_To">To (seconds since midnight).</param>
		public TimeWindow(Int32 p_From, Int32 p_To)
		{
			// Remember.
			m_From = p_From;
			m_To = p_To;
			m_Now = DateTime.Now;
		}

		#endregion

		#region Methods

		/// <summary>Is the window shorter than 15 minutes?</summary>
		/// <returns>True if too short.</returns>
		public Boolean IsTooShort()
		{
			return m_From < m_To && m_To - m_From < 900 || m_From > m_To && m_From - m_To > 85500;
		}

		/// <summary>Does the window leave less than 15 minutes of the day?</summary>
		/// <returns>True if nearly the whole day.</returns>
		public Boolean IsInverted()
		{
			return this.HasWindow() && m_From < m_To && m_To - m_From > 85500 || m_From > m_To && m_From - m_To < 900;
		}

		/// <summary>Is the window active now?</summary>
		/// <returns>True if active.</returns>
		public Boolean IsActiveNow()
		{
			if (this.IsTooShort())
				return false;

			var s_Now = (Int32)m_Now.TimeOfDay.TotalSeconds;
			if (this.HasWindow() && !this.IsInverted())
			{
				if (m_From < m_To)
					return m_From <= s_Now && s_Now < m_To;
				return m_From <= s_Now || s_Now < m_To;
			}
			return true;
		}

		/// <summary>Is a window set?</summary>
		/// <returns>True if set.</returns>
		public Boolean HasWindow()
		{
			return m_From != m_To;
		}

		/// <summary>Time until the window changes its state (at least 5 minutes).</summary>
		/// <returns>Time span.</returns>
		public TimeSpan GetTimeUntilNextWindow()
		{
			var s_Active = this.IsActiveNow();
			var s_Earliest = m_Now.AddMinutes(5.0);
			var s_Midnight = new DateTime(m_Now.Year, m_Now.Month, m_Now.Day, 0, 0, 0);
			var s_Next = s_Midnight.AddSeconds(s_Active ? m_To : m_From);
			var s_Now = (Int32)m_Now.TimeOfDay.TotalSeconds;
			if (s_Active && m_To < m_From && s_Now >= m_From || !s_Active && m_From < m_To && s_Now >= m_To)
				s_Next = s_Next.AddDays(1.0);
			return (s_Earliest > s_Next ? s_Earliest : s_Next) - m_Now;
		}

		#endregion
	}

	#endregion
}

#endregion
