/*
 * Names a registry key, value name and expected substring, and reports whether the stored string
 * contains that substring.
 */
namespace MSI
{
	using System;
	using Microsoft.Win32;

	public class k_RegistryInformation
	{
		#region fields
		//#########################################################################
		private string ms_RegistryKey;
		private string ms_RegistryValue;
		private string ms_RegistryValueName;
		#endregion

		#region properties
		//#########################################################################
		public string RegistryKey
		{
			get { return ms_RegistryKey; }
			set { ms_RegistryKey = value; }
		}
		//#########################################################################
		public string RegistryValue
		{
			get { return ms_RegistryValue; }
			set { ms_RegistryValue = value; }
		}

		//#########################################################################
		public string RegistryValueName
		{
			get { return ms_RegistryValueName; }
			set { ms_RegistryValueName = value; }
		}
		#endregion

		#region methods
		//#########################################################################
		public bool IsAvailable ()
		{
			try
			{
				// A missing value name yields the empty default. A missing key makes GetValue
				// return null, so Contains throws, and a non-string value fails the cast. The
				// catch turns both into false.
				string loc_RegistryValue = (string)Registry.GetValue(RegistryKey, RegistryValueName, string.Empty);
				return loc_RegistryValue.Contains(ms_RegistryValue);
			}
			catch
			{ return false; }
		}
		#endregion
	}
}
