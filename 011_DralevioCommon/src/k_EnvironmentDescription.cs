/*
 * Describes the process environment and expands macros in texts and paths.
 * k_EnvironmentDescription keeps its own environment variables, which take precedence over those
 * read through IOperatingSystem. Its user variables are preset from the application directory and
 * the product details. Each known macro is replaced by regex, and unknown ones stay as written.
 * ExpandPath repeats both expansions so that macros produced by other macros are expanded too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Dralevio.Common
{
	/// <summary>What the environment description asks of the operating system.</summary>
	public interface IOperatingSystem
	{
		string ComputerName { get; }
		string GetEnvironmentVariable(string as_Name);
	}

	/// <summary>
	/// Expands the two kinds of macros in paths and texts: environment variables written
	/// %NAME% (the description's own, else the process's) and user variables written $(Name)
	/// (AppDir, ProductName, CompanyName, ProductVersion and those set by SetUserVariable).
	/// </summary>
	public interface IEnvironmentDescription
	{
		string ComputerName { get; }
		string ExpandPath(string as_Path);
		string ExpandEnvironmentVariables(string as_Text);
		string ExpandUserVariables(string as_Text);
		bool ContainsEnvironmentVariables(string as_Text);
		bool ContainsUserVariables(string as_Text);
		string GetEnvironmentVariable(string as_Name);
		void SetEnvironmentVariable(string as_Name, string as_Value);
		void SetUserVariable(string as_Name, string as_Value);
	}

	public interface IEditableEnvironmentDescription : IEnvironmentDescription
	{
		void AddEnvironmentVariable(string as_Name, string as_Value);
	}

	/// <summary>The operating system this process runs on.</summary>
	public sealed class k_OperatingSystem : IOperatingSystem
	{
		public string ComputerName => Environment.MachineName;

		public string GetEnvironmentVariable(string as_Name) => Environment.GetEnvironmentVariable(as_Name);
	}

	public class k_EnvironmentDescription : IEditableEnvironmentDescription
	{
		/// <summary>
		/// The name may hold no percent sign or whitespace. "%TEMP%\x" matches TEMP, while "100%
		/// sure%" matches nothing because of the space.
		/// </summary>
		private static readonly Regex EnvironmentVariable = new Regex(@"%([^%\s]+)%");
		/// <summary>
		/// The name runs up to the first ")" and may hold no whitespace.
		/// </summary>
		private static readonly Regex UserVariable = new Regex(@"\$\(([^)\s]+)\)");
		/// <summary>
		/// Caps the passes of ExpandPath, so a macro that expands to itself, or two macros that
		/// expand to each other, stop after ten passes and the text is returned as it then stands.
		/// </summary>
		private const int MaxExpansionDepth = 10;

		private readonly IOperatingSystem mk_OperatingSystem;
		/// <summary>
		/// Keys ignore case, so %path% and %PATH% are one entry.
		/// </summary>
		private readonly Dictionary<string, string> mk_EnvironmentVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, string> mk_UserVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public k_EnvironmentDescription(IOperatingSystem ak_OperatingSystem)
			: this(ak_OperatingSystem, null, null, null, null)
		{
		}

		public k_EnvironmentDescription(IOperatingSystem ak_OperatingSystem, string as_CompanyName, string as_ProductName, Version ak_ProductVersion, string as_AppDirectory)
		{
			mk_OperatingSystem = ak_OperatingSystem ?? throw new ArgumentNullException(nameof(ak_OperatingSystem));
			// The trailing separator is dropped so that "$(AppDir)\file" gets a single separator:
			// "C:\App\" becomes "C:\App". RemoveEnd keeps a text of one character, so a root "/"
			// stays.
			AppDirectory = (as_AppDirectory ?? AppDomain.CurrentDomain.BaseDirectory).RemoveEnd(Path.DirectorySeparatorChar);
			mk_UserVariables["AppDir"] = AppDirectory;
			// These names are stored even when their value is null. TryGetUserVariable treats a
			// null value as absent, so $(CompanyName) stays unexpanded when no company name was
			// given.
			mk_UserVariables["CompanyName"] = as_CompanyName;
			mk_UserVariables["ProductName"] = as_ProductName;
			mk_UserVariables["ProductVersion"] = ak_ProductVersion?.ToString();
		}

		public string AppDirectory { get; }

		public string ComputerName => mk_OperatingSystem.ComputerName;

		public virtual bool TryGetUserVariable(string as_Name, out string as_Value)
		{
			return mk_UserVariables.TryGetValue(as_Name, out as_Value) && as_Value != null;
		}

		public void SetUserVariable(string as_Name, string as_Value)
		{
			mk_UserVariables[as_Name] = as_Value;
		}

		public string GetEnvironmentVariable(string as_Name)
		{
			// A name stored here with a null value still hides the operating system's value.
			// Expand then keeps %NAME% as written, because the lookup returned null.
			return mk_EnvironmentVariables.TryGetValue(as_Name, out string ls_Value) ? ls_Value : mk_OperatingSystem.GetEnvironmentVariable(as_Name);
		}

		public void SetEnvironmentVariable(string as_Name, string as_Value)
		{
			mk_EnvironmentVariables[as_Name] = as_Value;
		}

		public void AddEnvironmentVariable(string as_Name, string as_Value)
		{
			// Overwrites an existing value instead of failing on a duplicate name.
			mk_EnvironmentVariables[as_Name] = as_Value;
		}

		public string ExpandEnvironmentVariables(string as_Text)
		{
			return Expand(as_Text, EnvironmentVariable, GetEnvironmentVariable);
		}

		public string ExpandUserVariables(string as_Text)
		{
			// Goes through the virtual TryGetUserVariable, so a derived class's lookup also
			// applies to expansion.
			return Expand(as_Text, UserVariable, n => TryGetUserVariable(n, out string v) ? v : null);
		}

		/// <summary>
		/// Expands both kinds of macros until none that is known is left, and writes the path with
		/// this system's directory separator.
		/// </summary>
		public string ExpandPath(string as_Path)
		{
			if (as_Path == null)
				return null;
			string ls_Path = as_Path;
			// For example, with user variable Root = "%BASE%\x" and BASE = "C:\d", the path
			// "$(Root)\y" becomes "%BASE%\x\y" on the first pass and "C:\d\x\y" on the second. The
			// third pass changes nothing, which ends the loop.
			for (int i = 0; i < MaxExpansionDepth; i++)
			{
				// Environment variables are expanded before user variables, so %...% inside a user
				// variable's value waits for the next pass.
				string ls_Expanded = ExpandUserVariables(ExpandEnvironmentVariables(ls_Path));
				if (ls_Expanded == ls_Path)
					break;
				ls_Path = ls_Expanded;
			}
			// Backslashes become slashes only where the separator is "/"; elsewhere the path keeps
			// whatever separators it has.
			return Path.DirectorySeparatorChar == '/' ? ls_Path.Replace('\\', '/') : ls_Path;
		}

		public bool ContainsEnvironmentVariables(string as_Text) => as_Text != null && EnvironmentVariable.IsMatch(as_Text);

		public bool ContainsUserVariables(string as_Text) => as_Text != null && UserVariable.IsMatch(as_Text);

		private static string Expand(string as_Text, Regex ak_Macro, Func<string, string> ak_Lookup)
		{
			if (as_Text == null)
				return null;
			// Group 1 holds the bare name. When the lookup returns null, m.Value puts back the
			// whole macro, delimiters included.
			return ak_Macro.Replace(as_Text, m => ak_Lookup(m.Groups[1].Value) ?? m.Value);
		}
	}
}
