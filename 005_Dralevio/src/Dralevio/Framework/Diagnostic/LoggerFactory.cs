/*
 * Puts NLog behind the program's ILogger and ILoggerFactory. The factory asks NLog's LogManager
 * for a logger by name and wraps it, and the wrapper forwards each call with the same exception,
 * message and arguments, so NLog's configuration decides the levels and targets.
 */
using System;

namespace Dralevio.Framework.Diagnostic
{
	/// <summary>A named logger; message texts take NLog's format (positional or named holes).</summary>
	public interface ILogger
	{
		/// <summary>
		/// True when the configured level lets Debug messages through for this logger's name.
		/// </summary>
		bool IsDebugEnabled { get; }

		void Trace(string as_Message, params object[] ak_Args);
		void Trace(Exception ak_Exception, string as_Message, params object[] ak_Args);
		void Debug(string as_Message, params object[] ak_Args);
		void Debug(Exception ak_Exception, string as_Message, params object[] ak_Args);
		void Info(string as_Message, params object[] ak_Args);
		void Info(Exception ak_Exception, string as_Message, params object[] ak_Args);
		void Warn(string as_Message, params object[] ak_Args);
		void Warn(Exception ak_Exception, string as_Message, params object[] ak_Args);
		void Error(string as_Message, params object[] ak_Args);
		void Error(Exception ak_Exception, string as_Message, params object[] ak_Args);
	}

	public interface ILoggerFactory
	{
		ILogger Create(string as_Name);
		ILogger Create(Type ak_Type);
	}

	/// <summary>Creates loggers that write through NLog; its configuration decides where to.</summary>
	public class LoggerFactory : ILoggerFactory
	{
		/// <summary>
		/// One shared instance; the factory holds no state of its own.
		/// </summary>
		public static LoggerFactory Default { get; } = new LoggerFactory();

		/// <summary>
		/// Each call builds a new wrapper around the logger that NLog gives for the name.
		/// </summary>
		public ILogger Create(string as_Name) => new k_NLogLogger(NLog.LogManager.GetLogger(as_Name));

		/// <summary>
		/// Named by the type's full name, such as "Dralevio.Framework.DisposableExtensions", so
		/// NLog rules can match it by namespace; nested types contain "+".
		/// </summary>
		public ILogger Create(Type ak_Type) => Create(ak_Type.FullName);

		private sealed class k_NLogLogger : ILogger
		{
			private readonly NLog.Logger mk_Logger;

			public k_NLogLogger(NLog.Logger ak_Logger)
			{
				mk_Logger = ak_Logger;
			}

			/// <summary>
			/// Read from NLog on each access, so a changed configuration is seen at once.
			/// </summary>
			public bool IsDebugEnabled => mk_Logger.IsDebugEnabled;

			/// <summary>
			/// Message and arguments reach NLog unformatted, and NLog formats them only when the
			/// level is enabled.
			/// </summary>
			public void Trace(string as_Message, params object[] ak_Args) => mk_Logger.Trace(as_Message, ak_Args);
			public void Trace(Exception ak_Exception, string as_Message, params object[] ak_Args) => mk_Logger.Trace(ak_Exception, as_Message, ak_Args);
			public void Debug(string as_Message, params object[] ak_Args) => mk_Logger.Debug(as_Message, ak_Args);
			public void Debug(Exception ak_Exception, string as_Message, params object[] ak_Args) => mk_Logger.Debug(ak_Exception, as_Message, ak_Args);
			public void Info(string as_Message, params object[] ak_Args) => mk_Logger.Info(as_Message, ak_Args);
			public void Info(Exception ak_Exception, string as_Message, params object[] ak_Args) => mk_Logger.Info(ak_Exception, as_Message, ak_Args);
			public void Warn(string as_Message, params object[] ak_Args) => mk_Logger.Warn(as_Message, ak_Args);
			public void Warn(Exception ak_Exception, string as_Message, params object[] ak_Args) => mk_Logger.Warn(ak_Exception, as_Message, ak_Args);
			public void Error(string as_Message, params object[] ak_Args) => mk_Logger.Error(as_Message, ak_Args);
			public void Error(Exception ak_Exception, string as_Message, params object[] ak_Args) => mk_Logger.Error(ak_Exception, as_Message, ak_Args);
		}
	}
}
