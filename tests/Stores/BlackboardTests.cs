/*
 * Tests k_SQLiteBlackboardManager on SQLite files, each in a fresh temporary folder. The tests
 * cover values with their update time and expiry, change handlers filtered by path and change
 * mask, and parts opened with Get below a key prefix. Open builds the manager with a binary
 * serializer and the CtS path. Opening the same file a second time shows what persists. Keys are
 * dotted paths, written either literally or taken from k_ClassPath; an FP prefix ends in a dot, as
 * the handler output shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.Serialization;
using Dralevio.Data.Collections.SpecializedT;
using Dralevio.Longinus.Common.Blackboard;
using SiteKiosk.Remote.Client;
using Xunit;

namespace Tests.Stores
{
	public class BlackboardTests
	{
		/// <summary>
		/// Each call makes its own folder, named from as_Name and a new Guid, so no two tests share
		/// a database file.
		/// </summary>
		public static string NewFile(string as_Name) => Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), as_Name + "-" + Guid.NewGuid().ToString("N"))).FullName, as_Name + ".db");

		public static k_SQLiteBlackboardManager Open(string as_File) => k_SQLiteBlackboardManager.CreateForPath(((IDbFactoryCreator)new DbFactoryCreator()).Create(),
			as_File, "test", k_SerializerFactory<k_FormatterBinarySerializer>.Instance, k_ClassPath<CtS>.FP);

		[Fact]
		public void ValuesAreKeptWithTheirTimeAcrossReopeningAndCmpNSetWritesOnlyWhatDiffers()
		{
			string s_File = NewFile("bb");
			string s_Port = k_ClassPath<CtS.VNC.Server.Port>.FN;
			using (var k_Board = Open(s_File))
			{
				k_Board.SetValue(s_Port, 5901);
				// CmpNSetValue returns true when it writes, and false when the stored value is
				// already equal.
				Assert.True(k_Board.CmpNSetValue(k_ClassPath<Local.Server.Address>.FN, "server"));
				Assert.False(k_Board.CmpNSetValue(k_ClassPath<Local.Server.Address>.FN, "server"));
			}
			using (var k_Board = Open(s_File))
			{
				// After reopening, TryGetItem also returns the update time, which must be within a
				// minute of now.
				Assert.True(k_Board.TryGetItem(s_Port, out int i_Port, out DateTime r_Updated));
				Assert.Equal(5901, i_Port);
				Assert.InRange(DateTime.UtcNow - r_Updated, TimeSpan.Zero, TimeSpan.FromMinutes(1));
				// Reading the stored int as a string fails, so the type of the read must match the
				// stored value.
				Assert.False(k_Board.TryGetValue(s_Port, out string _));
				Assert.True(k_Board.TryGetItem(k_ClassPath<Local.Server.Address>.FN, out r_Expirable r_Item));
				Assert.Equal("server", r_Item.Value);
				// RemoveItem gives true once, then false when the key is already gone.
				Assert.True(k_Board.CmpNSetValue(k_ClassPath<Local.Server.Address>.FN, "other"));
				Assert.True(k_Board.RemoveItem(s_Port));
				Assert.False(k_Board.RemoveItem(s_Port));
				Assert.False(k_Board.TryGetValue(s_Port, out int _));
			}
		}

		[Fact]
		public void AnExpiredItemReadsAsMissingKeepsItsExpiryOnSetValueAndRemoveExpiredDeletesIt()
		{
			using (var k_Board = Open(NewFile("bb")))
			{
				// SetValue on an item that has an expiry keeps the 300 ms expiry, so after 400 ms
				// the new value 2 reads as missing.
				k_Board.SetItem("Local.Short", 1, TimeSpan.FromMilliseconds(300));
				k_Board.SetValue("Local.Short", 2);
				k_Board.SetItem("Local.Long", 1, TimeSpan.FromDays(1));
				Assert.True(k_Board.TryGetValue("Local.Short", out int i_Value));
				Assert.Equal(2, i_Value);
				Thread.Sleep(400);
				Assert.False(k_Board.TryGetValue("Local.Short", out i_Value));
				// RemoveExpired returns the number of items deleted: only Local.Short, while the
				// one-day item stays.
				Assert.Equal(1, k_Board.RemoveExpired());
				Assert.True(k_Board.TryGetValue("Local.Long", out i_Value));
			}
		}

		[Fact]
		public void ChangeHandlersGetTheChangesBelowTheirPathThatTheirMaskNames()
		{
			var k_Seen = new List<string>();
			// Each handler appends its prefix, key and change flags as an int; the prefix handler
			// also appends the old and new values.
			BlackboardChangeHandler k_Prefix = (id, prefix, change, key, old, value) => k_Seen.Add($"P {prefix}|{key} {(int)change} {old?.Value}>{value?.Value}");
			BlackboardChangeHandler k_Item = (id, prefix, change, key, old, value) => k_Seen.Add($"I {prefix}|{key} {(int)change}");
			using (var k_Board = Open(NewFile("bb")))
			{
				// The prefix handler watches insertions and deletions below Torrents.
				k_Board.AddChangeHandler(k_ClassPath<StC.TorrentManager.Torrents>.FP, e_BlackboardChangeType.ValueInsert | e_BlackboardChangeType.ValueDelete, k_Prefix);
				// The item handler names only MasterPassword, with the Modify mask.
				k_Board.AddChangeHandler(k_ClassPath<StC.Security.MasterPassword>.FN, e_BlackboardChangeType.Modify, k_Item);
				// Only three calls reach the handlers: inserting a, deleting a with old value 2,
				// and the first set of MasterPassword. The update to 2 is neither an insert nor a
				// delete, Other lies outside the prefix, the equal CmpNSetValue writes nothing,
				// and y is set after the handler is removed.
				k_Board.SetValue("StC.TorrentManager.Torrents.a", 1);
				k_Board.SetValue("StC.TorrentManager.Torrents.a", 2);
				k_Board.RemoveItem("StC.TorrentManager.Torrents.a");
				k_Board.SetValue("StC.TorrentManager.Other", 1);
				k_Board.SetValue("StC.Security.MasterPassword", "x");
				Assert.False(k_Board.CmpNSetValue("StC.Security.MasterPassword", "x"));
				k_Board.RemoveChangeHandler(k_Item);
				k_Board.SetValue("StC.Security.MasterPassword", "y");
			}
			// 9: ValueInsert and EndOfBatch; 12: ValueDelete and EndOfBatch
			Assert.Equal(new[] { "P StC.TorrentManager.Torrents.|a 9 >1", "P StC.TorrentManager.Torrents.|a 12 2>", "I StC.Security.MasterPassword| 9" }, k_Seen);
		}

		[Fact]
		public void APartHoldsTheKeysBelowItsPrefixWithPatternsAndItsAppliedVersion()
		{
			string s_File = NewFile("bb");
			using (var k_Board = Open(s_File))
			using (IBlackboard k_Part = k_Board.Get(k_ClassPath<StC.TorrentManager>.FP))
			using (IBlackboard k_Own = k_Board.Get(k_ClassPath<CtS.TorrentManager.Port>.FN))
			{
				// A part got for a full key name addresses that one key with a null key. Set on it
				// returns true when it writes and false for the same value.
				Assert.False(k_Own.TryGet(null, out int i_Port, out _));
				Assert.True(k_Own.Set(null, 59577, TimeSpan.FromDays(1)));
				Assert.False(k_Own.Set(null, 59577, TimeSpan.FromDays(1)));
				Assert.True(k_Board.TryGetValue(k_ClassPath<CtS.TorrentManager.Port>.FN, out i_Port));

				// Keys in a part are relative to its prefix; StC.TorrentManagerX shares the text
				// but not the dot, so it stays outside the part.
				k_Part.SetValue("Torrents.a", "A");
				k_Part.SetValue("Torrents.b", "B");
				k_Part.SetValue("Peers.deleteme", "P");
				k_Board.SetValue("StC.TorrentManagerX", "outside");
				// The keys come back in key order, not in the order they were inserted.
				Assert.Equal(new[] { "Peers.deleteme", "Torrents.a", "Torrents.b" }, k_Part.Select(i => i.Key));
				// FindAll and RemoveAll take regular expressions, matched against the keys
				// relative to the part.
				Assert.Equal(new[] { "A", "B" }, k_Part.FindAll("Torrents\\.").Select(i => i.Value.Value));
				Assert.Equal(1, k_Part.RemoveAll("deleteme"));
				Assert.True(k_Part.Remove("Torrents.a"));
				Assert.Equal(new[] { "Torrents.b" }, k_Part.Select(i => i.Key));
				// RemoveAllItems matches full keys; only Torrents.b is left to remove, and the X
				// key does not match the escaped dot.
				Assert.Equal(1, k_Board.RemoveAllItems("StC\\.TorrentManager\\..*"));
				Assert.True(k_Board.TryGetValue("StC.TorrentManagerX", out string _));

				// AppliedVersion is stored in the file and read back after reopening.
				k_Part.AppliedVersion = 42;
			}
			using (var k_Board = Open(s_File))
			using (IBlackboard k_Part = k_Board.Get(k_ClassPath<StC.TorrentManager>.FP))
			{
				Assert.Equal(42, k_Part.AppliedVersion);
				k_Part.RemoveAppliedVersion();
				Assert.Null(k_Part.AppliedVersion);
				// Get with the same prefix gives the same Id, and a different prefix gives another
				// one.
				Assert.Equal(k_Part.Id, k_Board.Get(k_ClassPath<StC.TorrentManager>.FP).Id);
				Assert.NotEqual(k_Part.Id, k_Board.Get(k_ClassPath<StC>.FP).Id);
			}
		}
	}
}
