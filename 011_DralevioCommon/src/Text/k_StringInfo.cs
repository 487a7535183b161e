/*
 * Holds metadata for a string as a set of e_StringMetaFlags and a dictionary of named properties,
 * with an optional fallback info. TryGetMetaProperty checks this info's own dictionary first, then
 * walks the fallback chain recursively. The MetaFlags getter ORs in the flags of the whole chain,
 * while the Is* properties read and write only this instance's own flags. Equals and GetHashCode
 * consider only own flags and own properties.
 */
using System.Collections.Generic;

namespace Dralevio.Common.Text
{
	public class k_StringInfo
	{
		/// <summary>
		/// This single instance is shared, and its flags and dictionary can be changed, so any
		/// change made through it is seen by every user of Default.
		/// </summary>
		public static readonly k_StringInfo Default = new k_StringInfo (e_StringMetaFlags.None);

		private k_StringInfo mk_FallbackInfo;
		private IDictionary<string, object> mk_MetaProperties;
		private e_StringMetaFlags me_MetaFlags;


		public k_StringInfo (e_StringMetaFlags ae_MetaFlags)
		{
			mk_FallbackInfo = null;
			me_MetaFlags = ae_MetaFlags;
			mk_MetaProperties = new Dictionary<string, object>();
		}


		public k_StringInfo
			(e_StringMetaFlags ae_MetaFlags, IDictionary<string, object> ak_DefaultMetaProperties)
		{
			mk_FallbackInfo = null;
			me_MetaFlags = ae_MetaFlags;
			// The passed dictionary is stored by reference rather than copied, so the caller's
			// later changes to it show up in this info.
			mk_MetaProperties = ak_DefaultMetaProperties != null ?
				ak_DefaultMetaProperties : 
				new Dictionary<string, object>();
		}

		public IDictionary<string, object> MetaProperties
		{
			get { return mk_MetaProperties; }
		}

		public e_StringMetaFlags MetaFlags {
			get
			{
				// For example, own Expandable plus a fallback chain holding Encoded yields
				// Expandable | Encoded. The chain can only add flags, never clear them.
				return FallbackInfo != null ?
					me_MetaFlags | FallbackInfo.MetaFlags :
					me_MetaFlags;
			}
			set { me_MetaFlags = value; }
		}

		public bool IsExpandable
		{
			// Reads only own flags, so a flag set only on the fallback shows in MetaFlags while
			// this property returns false.
			get { return (me_MetaFlags & e_StringMetaFlags.Expandable) == e_StringMetaFlags.Expandable; }
			set
			{
				if (value)
					me_MetaFlags |= e_StringMetaFlags.Expandable;
				else
					me_MetaFlags &= ~e_StringMetaFlags.Expandable;
			}
		}

		public bool IsExpandableUndefined
		{
			get { return (me_MetaFlags & e_StringMetaFlags.ExpandableUndefined) ==
				             e_StringMetaFlags.ExpandableUndefined; }
			set
			{
				if (value)
					me_MetaFlags |= e_StringMetaFlags.ExpandableUndefined;
				else
					me_MetaFlags &= ~e_StringMetaFlags.ExpandableUndefined;
			}
		}

		public k_StringInfo FallbackInfo
		{
			get { return mk_FallbackInfo; }
			set { mk_FallbackInfo = value; }
		}

		public bool IsEncoded
		{
			get { return (me_MetaFlags & e_StringMetaFlags.Encoded) == e_StringMetaFlags.Encoded; }
			set
			{
				if (value)
					me_MetaFlags |= e_StringMetaFlags.Encoded;
				else
					me_MetaFlags &= ~e_StringMetaFlags.Encoded;
			}
		}

		/// <summary>
		/// Ignores the fallback chain; both infos hold the same number of properties, with equal
		/// values (null equals only null) under the same names.
		/// </summary>
		public override bool Equals (object ak_StringInfoObj)
		{
			var lk_StringInfo = ak_StringInfoObj as k_StringInfo;
			if (lk_StringInfo == null)
				return false;

			if (me_MetaFlags != lk_StringInfo.me_MetaFlags ||
			    mk_MetaProperties.Count != lk_StringInfo.mk_MetaProperties.Count)
				return false;

			object lk_OtherValue;
			foreach (var lk_KeyValue in mk_MetaProperties)
			{
				if (!lk_StringInfo.mk_MetaProperties.TryGetValue (lk_KeyValue.Key, out lk_OtherValue))
					return false;

				if (!object.Equals (lk_KeyValue.Value, lk_OtherValue))
					return false;
			}
		
			return true;
		}

		public override int GetHashCode()
		{
			// Combines the property values' hashes regardless of their order, so infos holding
			// equal but separate dictionaries hash alike.
			var li_PropertiesHashCode = 0;
			foreach (var lk_KeyValue in mk_MetaProperties)
				li_PropertiesHashCode ^= lk_KeyValue.Value != null ? lk_KeyValue.Value.GetHashCode() : 0;

			// Flags are shifted up 8 bits and the property hash 16 bits, then combined with XOR.
			// Key names are not hashed, so infos differing only in key names collide, and Equals
			// still tells them apart.
			return ((int) me_MetaFlags) << 8 ^ (li_PropertiesHashCode << 16);
		}

		public object MetaProperty(string as_PropertyName)
		{
			object lk_PropertyValue = null;
			// Returns null both when the name is missing along the chain and when it maps to null.
			TryGetMetaProperty (as_PropertyName, ref lk_PropertyValue);
			return lk_PropertyValue;
		}

		public bool TryAddMetaProperty(string as_PropertyName, object ak_Object)
		{
			try
			{
				// Add throws on a duplicate name (and, for Dictionary, on a null name). The catch
				// turns that into false and leaves the existing value in place.
				mk_MetaProperties.Add (as_PropertyName, ak_Object);
				return true;
			}
			catch { return false; }
		}

		public bool TryGetMetaProperty (string as_PropertyName, ref object ak_Object)
		{
			object lk_PropObj;

			// A name found here with a null value still counts as found and hides any value in the
			// fallback chain.
			if (mk_MetaProperties.TryGetValue (as_PropertyName, out lk_PropObj))
			{
				ak_Object = lk_PropObj;
				return true;
			}

			return mk_FallbackInfo != null && 
				mk_FallbackInfo.TryGetMetaProperty (as_PropertyName, ref ak_Object);
		}
	}
}
