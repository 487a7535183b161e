/*
 * Stores at most one context object per Type for a client connection, and every read, add and
 * remove takes a lock on the dictionary.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Net
{
	public class k_ClientConnectionContext : IClientConnectionContext
	{
		public k_ClientConnectionContext()
		{
			mk_Context = new Dictionary<Type, Object>();
		}

		public bool RemoveContext(Type ak_RelatedType)
		{
			lock (mk_Context)
			{
				return mk_Context.Remove(ak_RelatedType);
			}
		}

		public bool TryAddContext(Type ak_RelatedType, Object ak_Object)
		{
			try
			{
				lock (mk_Context)
				{
					// A duplicate type, or a null type, throws an ArgumentException or one of its
					// subclasses, which turns into false; any existing entry is kept.
					mk_Context.Add(ak_RelatedType, ak_Object);
				}
			}
			catch (ArgumentException)
			{
				return false;
			}
			return true;
		}

		public bool TryGetContext(Type ak_RelatedType, out Object ak_Object)
		{
			lock (mk_Context)
			{
				return mk_Context.TryGetValue(ak_RelatedType, out ak_Object);
			}
		}

		private IDictionary<Type, Object> mk_Context;	  
	}
}
