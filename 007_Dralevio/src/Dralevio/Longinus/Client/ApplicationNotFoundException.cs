/*
 * Exception whose message quotes the missing application's name in single quotes.
 */
using System;

namespace Dralevio.Longinus.Client
{
	public class ApplicationNotFoundException : Exception
	{
		public ApplicationNotFoundException(string applicaitonName) : base("Application '" + applicaitonName + "' not found") { }
	}
}
