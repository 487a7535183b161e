/*
 * Exception a client job throws to end itself with a chosen result and, if given, an error code
 * taken from an inner exception. k_ClientJobBase.Command reads Result and Code from it, and also
 * uses its static GetErrorCode to give any system exception a numeric code.
 */
using System;
using System.ComponentModel;
using System.IO;
using Microsoft;

using k_JobResult = Dralevio.Longinus.Common.e_JobResult;

namespace Dralevio.Longinus.Client.Net
{
	public class k_ClientJobException : k_ClientExceptionBase
	{
		public static int GetErrorCode(Exception ak_Exception)
		{
			// The first matching type wins. Win32Exception gives its own native code, each other
			// listed type gives a fixed number, and anything else gives 0. Because
			// ArgumentException comes last, ArgumentNullException and ArgumentOutOfRangeException
			// also give 87.
			if (ak_Exception is Win32Exception)
			{
				return ((Win32Exception)ak_Exception).NativeErrorCode;
			}
			if (ak_Exception is FileNotFoundException)
			{
				return 2;
			}
			if (ak_Exception is DirectoryNotFoundException)
			{
				return 3;
			}
			if (ak_Exception is UnauthorizedAccessException)
			{
				return 5;
			}
			if (ak_Exception is DriveNotFoundException)
			{
				return 15;
			}
			if (ak_Exception is EndOfStreamException)
			{
				return 38;
			}
			if (ak_Exception is PathTooLongException)
			{
				return 111;
			}
			if (ak_Exception is FileLoadException)
			{
				return 11;
			}
			if (ak_Exception is AccessViolationException)
			{
				return 32;
			}
			if (ak_Exception is ArgumentException)
			{
				return 87;
			}
			return 0;
		}

		public static int? GetErrorCodeOrNull(Exception exception)
		{
			// An exception that is not a SystemException becomes null here and matches no type, so
			// it ends as null, just like a code of 0.
			int errorCode = GetErrorCode(exception as SystemException);
			if (errorCode == 0)
			{
				return null;
			}
			return errorCode;
		}

		public k_ClientJobException(IClientJob job, String as_ErrorMessage)
			: this(job, as_ErrorMessage, null)
		{ }

		public k_ClientJobException(IClientJob job, String as_ErrorMessage, k_JobResult? errorType)
			: base(as_ErrorMessage)
		{
			Requires.NotNull(job, "job");

			JobName = job.Name;
			// With no inner exception there is no code, so Command keeps the job's existing
			// ErrorCode.
			Code	= null;
			Result	= errorType;
		}

		public k_ClientJobException(IClientJob job, String errorMessage, k_JobResult? errorType, Exception innerEx)
			: base(errorMessage, innerEx)
		{
			Requires.NotNull(job, "job");

			JobName = job.Name;
			Code 	= GetErrorCodeOrNull(innerEx);
			Result	= errorType;
		}

		public String JobName
		{ get; set; }

		public int? Code
		{ get; set; }

		public k_JobResult? Result
		{ get; set; }

		public override string ToString()
		{
			return "Error in job \"" + JobName + "\".\n" + base.ToString();
		}
	}
}
