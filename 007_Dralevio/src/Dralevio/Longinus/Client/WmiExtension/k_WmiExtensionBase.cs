/*
 * Base for WMI extension plugins. The Query string is split on semicolons into property names, and
 * GetProperties asks the subclass for each named value of one instance. Setting Query clears the
 * cached name list so it is rebuilt on next access.
 */
using System;
using System.Collections.Generic;
using Dralevio.Longinus.Client.Net;
using Microsoft;

namespace Dralevio.Longinus.Client.WmiExtension
{
	public abstract class k_WmiExtensionBase : IWmiExtensionPlugin
	{
		#region Data
		private string ms_Query = null;
		private List<string> mk_PropNames = null;
		#endregion //Data

		#region Helpers
		protected abstract object GetValue(int instanceNr, string propName);
		#endregion //Helpers

		#region Constructor/destructor
		protected k_WmiExtensionBase() { }
		#endregion //Constructor/destructor

		#region Protected methods
		protected virtual List<string> PropertyNames
		{
			get
			{
				// Parsed lazily and cached. For example, " Name ; Size;;" yields Name and Size.
				// The list stays null while Query is null or empty.
				if (mk_PropNames == null && !string.IsNullOrEmpty(Query))
				{
					mk_PropNames = new List<string>();
					foreach (var s in Query.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
						mk_PropNames.Add(s.Trim());
				}
				return mk_PropNames;
			}
		}

		protected virtual void Clear()
		{
			mk_PropNames = null;
		}
		#endregion //Protected methods

		#region IWmiExtensionPlugin Members
		/// <summary>
		/// Gets instance parameters
		/// </summary>
		public IEnumerable<KeyValuePair<string, object>> GetProperties(int instanceNr)
		{
			// With the default InstanceCount of 1, instance numbers 1 and above are rejected.
			Requires.Range(instanceNr < InstanceCount, nameof(instanceNr));

			var lk_Values = new List<KeyValuePair<string, object>>();
			foreach (var s in PropertyNames ?? new List<string>())
			{
				try
				{
					// A property whose GetValue throws is left out of the returned list.
					lk_Values.Add(new KeyValuePair<string, object>(s, GetValue(instanceNr, s)));
				}
				catch {}
			}
			return lk_Values;
		}

		public virtual int InstanceCount => 1;

		public string Query
		{
			get { return ms_Query; }
			set
			{
				ms_Query = value;
				Clear();
			}
		}
		#endregion
	}
}
