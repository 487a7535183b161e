/*
 * Base for client jobs. It holds a job's name, arguments, connection, progress, result, error and
 * state, and turns job commands into calls of the overridable run, pause and abort methods.
 * Command is the single entry point: it sets the state and checks arguments and connection before
 * running. It turns any exception into a killed state with a result, code and message, and
 * rethrows only when a command connection was invalidated. Subclasses read their inputs through
 * the GetArgument helpers and can convert argument strings to typed values with StringToValue and
 * GetCimType.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft;
using NLog;
using Dralevio.Common.Utilities;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Net
{
	public abstract class k_ClientJobBase : IClientJob
	{
		public event EventHandler StateChangedEvent;

		public const string ms_DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Hidden so that every job is created with a name.
        /// </summary>
        private k_ClientJobBase()
		{
		}

		protected k_ClientJobBase(string as_Name)
		{
			ms_Name = as_Name;
		}
		
		public string Name
		{
			get { return ms_Name; }
		}

		public virtual IDictionary<string, string> Arguments
		{
			get { return mk_Arguments; }
			set { mk_Arguments = value; }
		}

		public IClientCommandSender Connection
		{
			get;
			set;
		}

		public String JobIdx
		{
			get;
			set;
		}

		public string ErrorMessage
		{
			get { return ms_ErrorMessage; }
			protected set { ms_ErrorMessage = value; }
		}

		public int ErrorCode
		{
			get { return mi_ErrorCode; }
			protected set { mi_ErrorCode = value; }
		}

		public virtual UInt16 Progress
		{
			get { return muw_Progress; }
			protected set { muw_Progress = value;  }
		}

		public e_JobResult Result
		{
			get { return me_Result; }
			protected set { me_Result = value; }
		}

		public virtual e_JobExecutionState State
		{
			get { return me_State; }
			// Every set raises StateChangedEvent, even when the value does not change.
			protected set 
			{ 
				me_State = value;
				SignalStateChange();
			}
		}

		public string SenderAddress
		{
			get;
			set;
		}

		public bool IsMaintenanceScreenRequired
		{
			// Only the exact lower-case string true counts; True or 1 give false.
			get { return Arguments != null && Arguments.ContainsKey("MaintenanceScreenRequired") && Arguments["MaintenanceScreenRequired"] == "true"; }
		}

		/// <summary>
		/// Returns false for an unknown command. After a handled exception it returns true, so true
		/// means the command was processed, not that the job succeeded.
		/// </summary>
		public virtual async Task<Boolean> Command(ISuspendNextJob suspender, e_JobCommands ae_Command)
		{
			Requires.NotNull(suspender, nameof(suspender));

			Log.Trace("Execute command {0} for {1}", ae_Command, Name);

			try
			{
				switch (ae_Command)
				{
					case e_JobCommands.Run:
						{
							// Running is signalled before the argument check, so a job with
							// missing arguments still goes to Running first and then to Killed
							// through the catch below.
							State = e_JobExecutionState.JES_Running;
							CheckForParameters();
							return await RunMethod(suspender);
						}
					case e_JobCommands.Pause:
						{
							return await PauseMethod();
						}
					case e_JobCommands.Abort:
						{
							return await AbortMethod();
						}
					default:
						{
							return false;
						}
				}
			}
			catch (k_ClientJobException e)
			{
				Log.Debug(e.InnerException ?? e, "ClientJobException executing command '{0}' for job '{1}': {2}", ae_Command, Name ?? "", e.Message);
				// Result and code from the exception are used when set; a null code keeps the
				// job's previous ErrorCode, and a null result becomes JR_UnexpectedError.
				State		= e_JobExecutionState.JES_Killed;
				Result	= e.Result ?? e_JobResult.JR_UnexpectedError;
				ErrorCode = e.Code ?? ErrorCode;
				ErrorMessage = e.Message;
			}
			catch (Exception e)
			{
				// Timeouts are logged without the exception object, so no stack trace is written
				// for them.
				if (e is TimeoutException || e.InnerException is TimeoutException)
				{
					Log.Debug("Exception executing command '" + ae_Command.ToString() + "' for job '" + Name + "': " + e.Message);
				}
				else
				{
					Log.Debug(e, "Exception executing command '" + ae_Command.ToString() + "' for job '" + Name + "': " + e.Message);
				}

				State = e_JobExecutionState.JES_Killed;
				if (e is k_CommandException)
				{
				    // k_ClientCommandException.ErrorCode is the HResult that k_CommandException
				    // set from its error code; other command exceptions get 108.
				    if (e is k_ClientCommandException)
				    {
				        ErrorCode = (e as k_ClientCommandException).ErrorCode;
				    }
				    else
				    {
                        ErrorCode = 108;
				    }
					Result = e_JobResult.JR_ControlPluginCommunicationFailed;
					ErrorMessage = e.InnerException != null ? e.InnerException.Message : e.Message;

					// State, result and message are set before the rethrow, so the job is already
					// marked killed when the exception reaches the caller.
					if ((e as k_CommandException).IsConnectionInvalid)
					{
						throw;
					}
				}
				else
				{
					Result = e_JobResult.JR_UnexpectedError;
                    // Only system exceptions get a mapped code, for example 5 for
                    // UnauthorizedAccessException; others keep the previous ErrorCode.
                    if (e is SystemException)
					{
                        ErrorCode = GetErrorCode(e);
					}
					ErrorMessage = "Job threw an exception: " + e.Message;
				}
			}

			return true;
		}
        
        protected static int GetErrorCode(Exception ex)
        {
            return k_ClientJobException.GetErrorCode(ex);
        }

        protected abstract Task<Boolean> RunMethod(ISuspendNextJob suspender);

		protected void CheckForParameters()
		{
			// When called from Command, these throws end as a killed job with
			// JR_IllegalJobDefinition instead of leaving the method.
			if (Arguments == null)
				throw new k_ClientJobException(this, @"Incomplete job information, Arguments missing.", e_JobResult.JR_IllegalJobDefinition);
			
			if (Connection == null)
				throw new k_ClientJobException(this, @"Incomplete job information, Connection missing.", e_JobResult.JR_IllegalJobDefinition);
		}
		
		protected void SignalStateChange()
		{
			if (StateChangedEvent != null)
				StateChangedEvent(this, null);
		}

        protected string GetArgumentByName(string name, string defValue = null, bool trim = false)
        {
            // A missing key or null Arguments gives defValue; trimming applies only to a value
            // that was found.
            if (null == Arguments || !Arguments.ContainsKey(name))
				return defValue;

			return trim ? Arguments[name].Trim() : Arguments[name];
        }

		protected string GetArgumentAsPathByName(string name, string defValue = null)
		{
			if (null == Arguments || !Arguments.ContainsKey(name))
				return defValue;

			// Example on Windows: " C:/data/in " becomes "C:\data\in".
			return Arguments[name].Trim().Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
		}

        protected Int64 GetArgumentByName(string name, Int64 defValue)
        {
			Boolean hasParam = null != Arguments && Arguments.ContainsKey(name);
			
			Int64 value;
			// A missing or unparsable value, such as abc, gives defValue.
			if (!hasParam || !Int64.TryParse(Arguments[name], out value))
				value = defValue;

			return value;
		}

		/// <summary>
		/// By default pause and abort are refused with false, and Command passes that result on.
		/// </summary>
		protected virtual Task<Boolean> PauseMethod()
		{
			return Task.FromResult(false);
		}

		protected virtual Task<Boolean> AbortMethod()
		{
			return Task.FromResult(false);
		}

		/// <summary>
		/// Parses with the invariant culture. Signed integers accept a leading sign and surrounding
		/// spaces, while unsigned ones accept only spaces, so -1 as UInt32 throws FormatException.
		/// Values out of range throw OverflowException, and types without a case throw
		/// ArgumentException.
		/// </summary>
		protected static object StringToValue(string as_Value, CimType ae_CimType)
		{
			switch (ae_CimType)
			{
				case CimType.String:
					{
						return as_Value;
					}
				case CimType.Boolean:
					{
						return Boolean.Parse(as_Value);
					}

				case CimType.SInt8:
				{
					return sbyte.Parse(as_Value, NumberStyles.Integer, NumberFormatInfo.InvariantInfo);
				}
				case CimType.UInt8:
				{
					return byte.Parse(as_Value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo);
				}

				case CimType.SInt16:
				{
					return short.Parse(as_Value, NumberStyles.Integer, NumberFormatInfo.InvariantInfo);
				}
				case CimType.UInt16:
				{
					return ushort.Parse(as_Value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo);
				}

				case CimType.SInt32:
				{
						return Int32.Parse(as_Value, NumberStyles.Integer, NumberFormatInfo.InvariantInfo);
				}
				case CimType.UInt32:
				{
					return uint.Parse(as_Value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo);
				}

				case CimType.SInt64:
				{
						return Int64.Parse(as_Value, NumberStyles.Integer, NumberFormatInfo.InvariantInfo);
				}
				case CimType.UInt64:
				{
					return ulong.Parse(as_Value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, NumberFormatInfo.InvariantInfo);
				}
				
				case CimType.Real32:
				{
					return Single.Parse(as_Value, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
				}

				case CimType.Real64:
				{
					return Double.Parse(as_Value, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
				}

				case CimType.DateTime:
				{
					// The value must match ms_DateTimeFormat exactly, apart from extra white
					// space.
					return DateTime.ParseExact(as_Value, ms_DateTimeFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AllowWhiteSpaces);
				}
				
				case CimType.Char16:
				{
					// Accepts a string of exactly one character.
					return Char.Parse(as_Value);
				}

				default:
				{
						throw new ArgumentException($"Value type {ae_CimType} is not supported");
				}
			}
		}

		/// <summary>
		/// An array is classified by its first element, so new int[] { 5 } gives SInt32 and an
		/// empty array gives None. Non-null values without a case, such as Double or SByte, give
		/// Object.
		/// </summary>
		protected static CimType GetCimType(object ak_Value)
		{
			if (ak_Value == null)
				return CimType.None;

			if (ak_Value.GetType().IsArray)
			{
				if (((Array)ak_Value).Length > 0)
				{
					ak_Value =  ((Array)ak_Value).GetValue(0);
				}
				else
				{
					return CimType.None;
				}
			}

			if (ak_Value is Int16)
				return CimType.SInt16;
			if (ak_Value is Int32)
				return CimType.SInt32;
			if (ak_Value is Single)
				return CimType.Real32;
			if (ak_Value is String)
				return CimType.String;
			if (ak_Value is Boolean)
				return CimType.Boolean;
			if (ak_Value is UInt16)
				return CimType.UInt16;
			if (ak_Value is UInt32)
				return CimType.UInt32;
			if (ak_Value is UInt64)
				return CimType.UInt64;
			if (ak_Value is Byte)
				return CimType.UInt8;
			if (ak_Value is Int64)
				return CimType.SInt64;
			if (ak_Value is Char)
				return CimType.Char16;
			if (ak_Value is DateTime)
				return CimType.DateTime;
			if (ak_Value != null)
				return CimType.Object;

			throw new Exception("Could not find according Cim type:" + ak_Value.GetType().ToString());
		}

        private String ms_Name;

		private String ms_ErrorMessage;
		private int mi_ErrorCode;
		private UInt16 muw_Progress;
		private e_JobResult me_Result;
		private e_JobExecutionState me_State;

		private IDictionary<string, string> mk_Arguments;

		private static Logger Log = LogManager.GetCurrentClassLogger();
	}
}
