/*
 * Defines the client-side contracts for the job system: registration event data, a client that
 * raises connection and new-job events, connections that send commands and keep context keyed by
 * type, jobs with execution state and arguments, job creators and a job store, phased request and
 * response objects, and the kinds of registration change. Only the event-args class has code.
 * Everything else is an interface, enum or delegate that other code implements or raises.
 */
using System;
using System.Net;

using Dralevio.Common;
using Dralevio.Common.Net;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Net;

namespace Dralevio.Longinus.Client.Net
{

	/// <summary>
	/// The machine id is set once in the constructor, and the private setter keeps it read-only to
	/// subscribers.
	/// </summary>
	public class k_RegistrationEventArgs : EventArgs
	{
		public k_RegistrationEventArgs( int ai_MachineId )
		{
			MachineId = ai_MachineId;
		}

		public int MachineId
		{
			get;
			private set;
		}
	}

	#region Interfaces

	public interface IClient : IClientDefaultConnectionManager
	{
		event Action<IClient, IClientRegistration> Connected;
		event EventHandler<NewJobArgs> NewJobReceived;
	}

	public interface IClientCommand : IDisposable
	{
		string Name { get; }
		int Version { get; }
	}

	public interface IClientConnection : IDisposable
	{
		IClientConnectionContext Context { get; set; }
		EndPoint EndPoint { get; }
		bool IsOpen { get; }
		EndPoint LocalEndPoint { get; }

		void Open();
		void Close();
		void Close( TimeSpan ar_Timeout );

		void SendCommand( IClientCommand ak_Command );
	}

	public interface IClientConnectionContext
	{
		/// <summary>
		/// The context store is keyed by Type, so it holds at most one object per related type, and
		/// the Try methods report success as a bool instead of throwing.
		/// </summary>
		bool RemoveContext( Type ak_RelatedType );
		bool TryAddContext( Type ak_RelatedType, object ak_Object );
		bool TryGetContext( Type ak_RelatedType, out object ak_Object );
	}

	public enum e_JobCommands
	{
		/// <summary>
		/// Numbering starts at 1, so default(e_JobCommands), which is 0, matches none of the named
		/// commands.
		/// </summary>
		Run = 1,
		Pause = 2,
		Abort = 3,
		Delete = 4
	}

	public interface IClientJob
	{
		event System.EventHandler StateChangedEvent;

		string Name { get; }

		// Execution State
		string ErrorMessage { get; }
		int ErrorCode { get; }
		ushort Progress { get; }
		Longinus.Common.e_JobResult Result { get; }
		Longinus.Common.e_JobExecutionState State { get; }

		// Custom data
		System.Collections.Generic.IDictionary<string, string> Arguments { get; set; }

		// Context
		IClientCommandSender Connection { get; set; }
		string JobIdx { get; set; }
		string SenderAddress { get; set; }

		/// <summary>
		/// The outcome arrives as an awaitable bool, and an ISuspendNextJob goes along with each
		/// command.
		/// </summary>
		System.Threading.Tasks.Task<bool> Command( ISuspendNextJob ak_Suspender, e_JobCommands ae_Command );
	}

	public interface IClientJobCreator
	{
		string[] SupportedJobs { get; }
		IClientJob Create( string as_Name );
		bool IsSupported( string as_Name );
	}

	public interface IClientJobManager
	{
		System.Collections.Generic.IEnumerable<IClientJob> GetJobs();
		/// <summary>
		/// A lookup by name returns an array because several jobs may share a name, while TryGetJob
		/// looks a job up by its JobIdx.
		/// </summary>
		IClientJob[] GetJobs( string as_JobName );
		void LoadJobs();
		void SaveJobs();
		bool TryAddJob( IClientJob ak_Job );
		bool TryGetJob( string as_JobIdx, out IClientJob ak_Job );
		bool TryRemoveJob( IClientJob ak_Job );
		bool TryRemoveJob( string as_JobIdx );
	}

	public interface IClientRequest
	{
		string FirstLine { get; set; }
		long RemainingBodyBytes { get; }

		System.Collections.Generic.IDictionary<string,string> Header { get; }

		/// <summary>
		/// The caller caps each chunk with ai_MaxChunkSize and can read RemainingBodyBytes to know
		/// when the body is exhausted.
		/// </summary>
		byte[] GetBodyData( long ai_MaxChunkSize );

		void PrepareHeader();
		void CompleteHeader();
		void PrepareBody();
		void CompleteBody();
	}

	public interface IClientResponse
	{
		void AddHeaderField( string as_Name, string as_Value );

		void AppendBodyData( byte[] ak_DataChunk );
		/// <summary>
		/// Callers can check CanAppendBodyData before passing a chunk to AppendBodyData.
		/// </summary>
		bool CanAppendBodyData { get; }

		long RemainingBodyBytes { get; }
		string StatusLine { get; set; }

		void PrepareHeader();
		void CompleteHeader();
		void PrepareBody();
		void CompleteBody();
	}

	public interface IClientStreamConnection : IClientConnection, IDisposable
	{
		System.IO.Stream InStream { get; }
		System.IO.Stream OutStream { get; }
	}

	public interface IPersistentClientJob : IClientJob
	{
		event System.EventHandler SaveStateEvent;

		/// <summary>
		/// Receives the state and progress the job had when it was saved, so the implementation can
		/// decide how to resume.
		/// </summary>
		void AfterLoad( Longinus.Common.e_JobExecutionState ae_OldState, ushort auc_OldProgress );
	}

	public interface IProxyClientJobCreator : IClientJobCreator
	{
		void AddJobCreator( IClientJobCreator ak_JobCreator );
		bool RemoveJobCreator( IClientJobCreator ak_JobCreator );
	}

	public interface ITypeBasedClientJobCreator : IClientJobCreator
	{
		bool AddJobType( string as_Name, Type ak_Type );
		bool RemoveJobType( string as_Name );
	}


	public delegate void RegistrationChangedDelegate( IClientRegistration ak_Sender, e_RegistrationChange ae_Result );

	/// <summary>
	/// The values run from Registered = 0 to RegisteredWithOtherServer = 8. Because aliases share a
	/// value, a switch cannot use both Registered and NewRegistration as case labels, and ToString
	/// on 0 may return any of the aliased names.
	/// </summary>
	public enum e_RegistrationChange
	{
		Registered,
		RegistrationChanged,
		RegistrationTimedOut,
		RegistrationFailed,
		RegistrationRemoved,
		DialupInfoChanged,
		MasterPasswordChanged,
		LostConnectionWithServer,
		RegisteredWithOtherServer,
		// Names of the same change share one value.
		NewRegistration = Registered,
		RegisterCompleted = Registered,
		RegistrationSucceeded = Registered,
		DataUpdate = RegistrationChanged,
		UpdateCompleted = RegistrationChanged,
		Unregistered = RegistrationRemoved,
		RegistrationExpired = RegistrationTimedOut

	}

	#endregion
}
