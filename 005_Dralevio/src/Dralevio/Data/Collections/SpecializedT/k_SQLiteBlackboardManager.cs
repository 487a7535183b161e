/*
 * Keeps a path-keyed store of serialized values in two SQLite tables behind one connection, with
 * k_Blackboard views that put a prefix before every key. Reads skip rows whose expiry ticks have
 * passed, and only RemoveExpired deletes such rows. Writes and removals run their statements under
 * mk_Lock and then call Notify outside it, which picks handlers by change mask and dotted path and
 * deserializes the old and new bytes for them. Part numbers come from the parts table through a
 * cache, so building a k_Blackboard or notifying a handler inserts a parts row for that prefix if
 * none exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.Serialization;

namespace Dralevio.Data.Collections.SpecializedT
{
	/// <summary>
	/// The blackboard kept in a SQLite database: table items (path, value serialized, time last
	/// set, expiry) and table parts (the number of each prefix a part was taken for, and the
	/// server version last applied to it). Change handlers are called after each write, on the
	/// writer's thread.
	/// </summary>
	public sealed class k_SQLiteBlackboardManager : IBlackboardManager, IDisposable
	{
		/// <summary>
		/// Guards the single connection, and every statement and reader runs inside it; Monitor
		/// locks are reentrant, so Write may call TryRead while already holding it.
		/// </summary>
		private readonly object mk_Lock = new object();
		private readonly DbConnection mk_Connection;
		private readonly ISerializer mk_Serializer;
		/// <summary>
		/// Maps prefix to part number with ordinal comparison; filled by GetPartId under mk_Lock
		/// and never cleared, since a prefix's row in parts keeps its id.
		/// </summary>
		private readonly Dictionary<string, int> mk_PartIds = new Dictionary<string, int>(StringComparer.Ordinal);
		/// <summary>
		/// Guarded by its own lock, apart from the database work; adding the same handler twice
		/// keeps two entries, and each is called.
		/// </summary>
		private readonly List<(string Path, e_BlackboardChangeType Changes, BlackboardChangeHandler Handler)> mk_Handlers = new List<(string, e_BlackboardChangeType, BlackboardChangeHandler)>();

		/// <summary>
		/// Opens (or creates) the blackboard database. as_SyncPrefix names the part whose values
		/// the client keeps in step with the server (what it sends).
		/// </summary>
		public static k_SQLiteBlackboardManager CreateForPath(DbProviderFactory ak_Factory, string as_DbFullName, string as_Name, ISerializer ak_Serializer, string as_SyncPrefix)
		{
			// GetFullPath comes first so that a bare file name still yields a directory to create;
			// CreateDirectory does nothing when the directory exists.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(as_DbFullName)));
			DbConnection lk_Connection = ak_Factory.OpenConnection("Data Source=" + as_DbFullName);
			return new k_SQLiteBlackboardManager(lk_Connection, as_Name, ak_Serializer, as_SyncPrefix);
		}

		private k_SQLiteBlackboardManager(DbConnection ak_Connection, string as_Name, ISerializer ak_Serializer, string as_SyncPrefix)
		{
			mk_Connection = ak_Connection;
			mk_Serializer = ak_Serializer;
			Name = as_Name;
			SyncPrefix = as_SyncPrefix;
			// Times are stored as UTC DateTime ticks; a NULL expires means the item never expires.
			mk_Connection.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS items (path TEXT PRIMARY KEY, value BLOB, updated INTEGER NOT NULL, expires INTEGER)");
			// UNIQUE on prefix is what lets GetPartId insert with OR IGNORE and then read back the
			// single id.
			mk_Connection.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS parts (id INTEGER PRIMARY KEY AUTOINCREMENT, prefix TEXT NOT NULL UNIQUE, applied INTEGER)");
		}

		public string Name { get; }

		public string SyncPrefix { get; }

		public IBlackboard Get(string as_Prefix)
		{
			// A null prefix becomes the empty one, whose view reaches every path; each call builds
			// a new view, which looks up, and may insert, the part row.
			return new k_Blackboard(this, as_Prefix ?? string.Empty);
		}

		public bool TryGetItem(string as_Path, out r_Expirable ar_Item)
		{
			bool lb_Found = TryRead(as_Path, out byte[] lk_Value, out _, out _);
			// A stored null value (a NULL blob) is still found, and it yields an item holding
			// null.
			ar_Item = lb_Found ? new r_Expirable(Deserialize(lk_Value)) : default(r_Expirable);
			return lb_Found;
		}

		public bool TryGetItem<T>(string as_Path, out T ak_Value, out DateTime ar_UpdatedUtc)
		{
			ak_Value = default(T);
			// False when the row is missing, expired, null or not a T; when the row is found but
			// is not a T, ar_UpdatedUtc still holds the row's time.
			if (!TryRead(as_Path, out byte[] lk_Value, out ar_UpdatedUtc, out _) || !(Deserialize(lk_Value) is T lk_Typed))
				return false;
			ak_Value = lk_Typed;
			return true;
		}

		public bool TryGetValue<T>(string as_Path, out T ak_Value)
		{
			return TryGetItem(as_Path, out ak_Value, out _);
		}

		public void SetValue(string as_Path, object ak_Value)
		{
			// An existing item keeps its expiry, and a new item gets none.
			Write(as_Path, ak_Value, null, true, false);
		}

		public void SetItem(string as_Path, object ak_Value, TimeSpan ar_ExpiresIn)
		{
			Set(as_Path, ak_Value, ar_ExpiresIn);
		}

		/// <summary>Sets the value to expire after the time given; true if it was new or differed.</summary>
		internal bool Set(string as_Path, object ak_Value, TimeSpan ar_ExpiresIn)
		{
			// Always replaces the expiry: 30 seconds gives UtcNow ticks plus 300,000,000.
			return Write(as_Path, ak_Value, DateTime.UtcNow + ar_ExpiresIn, false, false);
		}

		public bool CmpNSetValue(string as_Path, object ak_Value)
		{
			// Returns false, and neither writes nor notifies, when the serialized bytes equal the
			// stored ones.
			return Write(as_Path, ak_Value, null, true, true);
		}

		public bool RemoveItem(string as_Path)
		{
			byte[] lk_Old;
			lock (mk_Lock)
			{
				// An expired row counts as absent, so it is neither deleted here nor reported to
				// handlers.
				if (!TryRead(as_Path, out lk_Old, out _, out _))
					return false;
				using (DbCommand lk_Command = mk_Connection.CreateCommand("DELETE FROM items WHERE path = ?"))
				{
					lk_Command.AddParameter(as_Path);
					lk_Command.ExecuteNonQuery();
				}
			}
			// Runs after the lock is released; handlers get the old value and no new one.
			Notify(as_Path, e_BlackboardChangeType.ValueDelete, lk_Old, null);
			return true;
		}

		public int RemoveAllItems(string as_Pattern)
		{
			return RemoveAll(string.Empty, as_Pattern);
		}

		/// <summary>Removes the items below the prefix whose key below it matches the pattern.</summary>
		internal int RemoveAll(string as_Prefix, string as_Pattern)
		{
			// Reads the matching keys first, then deletes each one by its full path; the count
			// includes only those that RemoveItem still found, and each deletion notifies on its
			// own.
			return ReadItems(as_Prefix, as_Pattern).Count(i => RemoveItem(as_Prefix + i.Key));
		}

		public void AddChangeHandler(string as_Path, e_BlackboardChangeType ae_Changes, BlackboardChangeHandler ak_Handler)
		{
			lock (mk_Handlers)
				mk_Handlers.Add((as_Path, ae_Changes, ak_Handler));
		}

		public void RemoveChangeHandler(BlackboardChangeHandler ak_Handler)
		{
			// Removes every registration of this handler, whatever path it was added for.
			lock (mk_Handlers)
				mk_Handlers.RemoveAll(h => h.Handler == ak_Handler);
		}

		/// <summary>Deletes the items whose expiry has passed; returns how many.</summary>
		public int RemoveExpired()
		{
			lock (mk_Lock)
			{
				// Deletes rows without notifying any handler.
				using (DbCommand lk_Command = mk_Connection.CreateCommand("DELETE FROM items WHERE expires IS NOT NULL AND expires <= ?"))
				{
					lk_Command.AddParameter(DateTime.UtcNow.Ticks);
					return lk_Command.ExecuteNonQuery();
				}
			}
		}

		public void Dispose()
		{
			// Taken under the lock so that no statement is running on the connection while it
			// closes.
			lock (mk_Lock)
				mk_Connection.Dispose();
		}

		/// <summary>The items below the prefix that have not expired and whose key below it matches the pattern, with those keys.</summary>
		internal List<KeyValuePair<string, r_Expirable>> ReadItems(string as_Prefix, string as_Pattern)
		{
			var lk_Rows = new List<KeyValuePair<string, byte[]>>();
			lock (mk_Lock)
			{
				// SQLite's substr is 1-based: for prefix "a." it compares the first two
				// characters, and for the empty prefix it gives '' so every row qualifies.
				using (DbCommand lk_Command = mk_Connection.CreateCommand("SELECT path, value FROM items WHERE substr(path, 1, ?) = ? AND (expires IS NULL OR expires > ?) ORDER BY path"))
				{
					lk_Command.AddParameter(as_Prefix.Length);
					lk_Command.AddParameter(as_Prefix);
					lk_Command.AddParameter(DateTime.UtcNow.Ticks);
					using (DbDataReader lk_Reader = lk_Command.ExecuteReader())
					{
						while (lk_Reader.Read())
							lk_Rows.Add(new KeyValuePair<string, byte[]>(lk_Reader.GetString(0).Substring(as_Prefix.Length), lk_Reader.GetValue(1) as byte[]));
					}
				}
			}
			// Regex.IsMatch is unanchored, so pattern "b" keeps key "abc" and the empty pattern
			// keeps every key; filtering and deserializing run after the lock is released.
			return lk_Rows.Where(r => Regex.IsMatch(r.Key, as_Pattern)).Select(r => new KeyValuePair<string, r_Expirable>(r.Key, new r_Expirable(Deserialize(r.Value)))).ToList();
		}

		/// <summary>The number of the part taken for the prefix; the same prefix keeps its number.</summary>
		internal int GetPartId(string as_Prefix)
		{
			lock (mk_Lock)
			{
				if (mk_PartIds.TryGetValue(as_Prefix, out int li_Id))
					return li_Id;
				// Ignored when the prefix already has a row, so its id stays the one it was first
				// given, also across runs on the same file.
				using (DbCommand lk_Insert = mk_Connection.CreateCommand("INSERT OR IGNORE INTO parts (prefix) VALUES (?)"))
				{
					lk_Insert.AddParameter(as_Prefix);
					lk_Insert.ExecuteNonQuery();
				}
				using (DbCommand lk_Select = mk_Connection.CreateCommand("SELECT id FROM parts WHERE prefix = ?"))
				{
					lk_Select.AddParameter(as_Prefix);
					li_Id = Convert.ToInt32(lk_Select.ExecuteScalar());
				}
				mk_PartIds[as_Prefix] = li_Id;
				return li_Id;
			}
		}

		internal long? GetAppliedVersion(int ai_PartId)
		{
			lock (mk_Lock)
			{
				using (DbCommand lk_Command = mk_Connection.CreateCommand("SELECT applied FROM parts WHERE id = ?"))
				{
					lk_Command.AddParameter(ai_PartId);
					object lk_Applied = lk_Command.ExecuteScalar();
					// Both a missing row for the id and a NULL applied column give null.
					return lk_Applied == null || lk_Applied is DBNull ? (long?)null : Convert.ToInt64(lk_Applied);
				}
			}
		}

		internal void SetAppliedVersion(int ai_PartId, long? al_Version)
		{
			lock (mk_Lock)
			{
				// An id with no row changes nothing and raises no error.
				using (DbCommand lk_Command = mk_Connection.CreateCommand("UPDATE parts SET applied = ? WHERE id = ?"))
				{
					lk_Command.AddParameter(DbType.Int64, al_Version);
					lk_Command.AddParameter(ai_PartId);
					lk_Command.ExecuteNonQuery();
				}
			}
		}

		private bool TryRead(string as_Path, out byte[] ak_Value, out DateTime ar_UpdatedUtc, out object ak_Expires)
		{
			lock (mk_Lock)
			{
				// Rows past their expiry are treated as missing, the same test that ReadItems
				// uses.
				using (DbCommand lk_Command = mk_Connection.CreateCommand("SELECT value, updated, expires FROM items WHERE path = ? AND (expires IS NULL OR expires > ?)"))
				{
					lk_Command.AddParameter(as_Path);
					lk_Command.AddParameter(DateTime.UtcNow.Ticks);
					using (DbDataReader lk_Reader = lk_Command.ExecuteReader())
					{
						bool lb_Found = lk_Reader.Read();
						ak_Value = lb_Found ? lk_Reader.GetValue(0) as byte[] : null;
						// When no row is found this yields default(DateTime).
						ar_UpdatedUtc = lb_Found ? new DateTime(lk_Reader.GetInt64(1), DateTimeKind.Utc) : default(DateTime);
						// Returned raw, as ticks or DBNull, so that Write can store it back
						// unchanged.
						ak_Expires = lb_Found ? lk_Reader.GetValue(2) : null;
						return lb_Found;
					}
				}
			}
		}

		/// <summary>
		/// Writes the value; with ab_KeepExpiry an existing item keeps its expiry, else it gets the
		/// one given (null: none). With ab_OnlyIfDifferent an equal value is left alone. Returns
		/// whether the value was new or differed.
		/// </summary>
		private bool Write(string as_Path, object ak_Value, DateTime? ar_ExpiresUtc, bool ab_KeepExpiry, bool ab_OnlyIfDifferent)
		{
			// Serialized before the lock is taken; a null value is stored as a NULL blob.
			byte[] lk_New = ak_Value == null ? null : mk_Serializer.Serialize(ak_Value);
			byte[] lk_Old;
			bool lb_Existed, lb_Same;
			lock (mk_Lock)
			{
				lb_Existed = TryRead(as_Path, out lk_Old, out _, out object lk_Expires);
				// Compares byte by byte, and two nulls count as equal; an expired row is not
				// found, so writing over it counts as an insert.
				lb_Same = lb_Existed && StructuralComparisons.StructuralEqualityComparer.Equals(lk_Old, lk_New);
				// Without ab_OnlyIfDifferent an equal value is still written, with a new updated
				// time, and still notified as an update.
				if (lb_Same && ab_OnlyIfDifferent)
					return false;
				using (DbCommand lk_Command = mk_Connection.CreateCommand("INSERT OR REPLACE INTO items (path, value, updated, expires) VALUES (?, ?, ?, ?)"))
				{
					lk_Command.AddParameter(as_Path);
					lk_Command.AddParameter(lk_New);
					lk_Command.AddParameter(DateTime.UtcNow.Ticks);
					// The stored expiry is kept only when a live row existed; otherwise the given
					// ticks are stored, or NULL when there are none.
					lk_Command.AddParameter(DbType.Int64, ab_KeepExpiry && lb_Existed ? lk_Expires : (object)ar_ExpiresUtc?.Ticks);
					lk_Command.ExecuteNonQuery();
				}
			}
			Notify(as_Path, lb_Existed ? e_BlackboardChangeType.ValueUpdate : e_BlackboardChangeType.ValueInsert, lk_Old, lk_New);
			return !lb_Same;
		}

		private void Notify(string as_Path, e_BlackboardChangeType ae_Change, byte[] ak_Old, byte[] ak_New)
		{
			// EndOfBatch is added to every change, so a handler whose mask includes it receives
			// every change under its path.
			ae_Change |= e_BlackboardChangeType.EndOfBatch;
			List<(string Path, e_BlackboardChangeType Changes, BlackboardChangeHandler Handler)> lk_Handlers;
			lock (mk_Handlers)
				lk_Handlers = mk_Handlers.Where(h => (h.Changes & ae_Change) != 0 && (as_Path == h.Path || as_Path.StartsWith(h.Path.EndsWith(".") ? h.Path : h.Path + ".", StringComparison.Ordinal))).ToList();
			if (lk_Handlers.Count == 0)
				return;
			// Values are deserialized only when some handler matched; an insert has no old item
			// and a delete has no new one.
			r_Expirable? lr_Old = ae_Change.HasFlag(e_BlackboardChangeType.ValueInsert) ? (r_Expirable?)null : new r_Expirable(Deserialize(ak_Old));
			r_Expirable? lr_New = ae_Change.HasFlag(e_BlackboardChangeType.ValueDelete) ? (r_Expirable?)null : new r_Expirable(Deserialize(ak_New));
			foreach (var lk_Handler in lk_Handlers)
				lk_Handler.Handler(GetPartId(lk_Handler.Path), lk_Handler.Path, ae_Change, as_Path.Substring(lk_Handler.Path.Length), lr_Old, lr_New);
		}

		private object Deserialize(byte[] ak_Value)
		{
			return ak_Value == null ? null : mk_Serializer.Deserialize(ak_Value);
		}
	}

	/// <summary>The part of a k_SQLiteBlackboardManager below one prefix.</summary>
	public sealed class k_Blackboard : IBlackboard
	{
		private readonly k_SQLiteBlackboardManager mk_Manager;
		/// <summary>
		/// Joined to keys with no separator: prefix "a." with key "b" reaches "a.b", while prefix
		/// "a" gives "ab".
		/// </summary>
		private readonly string ms_Prefix;

		internal k_Blackboard(k_SQLiteBlackboardManager ak_Manager, string as_Prefix)
		{
			mk_Manager = ak_Manager;
			ms_Prefix = as_Prefix;
			// Looked up at construction, inserting the prefix's row in parts if it is new.
			Id = ak_Manager.GetPartId(as_Prefix);
		}

		public int Id { get; }

		public string GetPrefix() => ms_Prefix;

		public long? AppliedVersion
		{
			// Read from the database on each access, not cached.
			get => mk_Manager.GetAppliedVersion(Id);
			set => mk_Manager.SetAppliedVersion(Id, value);
		}

		/// <summary>
		/// Clears the version through the same update that the setter uses.
		/// </summary>
		public void RemoveAppliedVersion() => AppliedVersion = null;

		public r_Expirable? GetN(string as_Key) => mk_Manager.TryGetItem(ms_Prefix + as_Key, out r_Expirable lr_Item) ? lr_Item : (r_Expirable?)null;

		public bool TryGet<T>(string as_Key, out T ak_Value, out DateTime ar_UpdatedUtc) => mk_Manager.TryGetItem(ms_Prefix + as_Key, out ak_Value, out ar_UpdatedUtc);

		public bool TryGetValue<T>(string as_Key, out T ak_Value) => mk_Manager.TryGetValue(ms_Prefix + as_Key, out ak_Value);

		public void SetValue(string as_Key, object ak_Value) => mk_Manager.SetValue(ms_Prefix + as_Key, ak_Value);

		public bool Set(string as_Key, object ak_Value, TimeSpan ar_ExpiresIn) => mk_Manager.Set(ms_Prefix + as_Key, ak_Value, ar_ExpiresIn);

		public bool Remove(string as_Key) => mk_Manager.RemoveItem(ms_Prefix + as_Key);

		/// <summary>
		/// Keys come back relative to the prefix, ordered by full path.
		/// </summary>
		public IEnumerable<KeyValuePair<string, r_Expirable>> FindAll(string as_Pattern) => mk_Manager.ReadItems(ms_Prefix, as_Pattern);

		public int RemoveAll(string as_Pattern) => mk_Manager.RemoveAll(ms_Prefix, as_Pattern);

		/// <summary>
		/// The items are read when enumeration starts, so writes made during it are not seen.
		/// </summary>
		public IEnumerator<KeyValuePair<string, r_Expirable>> GetEnumerator() => mk_Manager.ReadItems(ms_Prefix, string.Empty).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>A part holds nothing of its own to release.</summary>
		public void Dispose()
		{
		}
	}
}
