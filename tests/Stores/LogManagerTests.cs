/*
 * Tests the log in two ways. The first test sets disabled-message conditions in the running
 * client's "Main" configuration and checks what reaches MessageWritten and the stored log. The
 * second drives a k_LogManager on its own file, limited to 20 messages. It covers trimming past
 * the limit, the summary of older messages, LimitMessagesTo, deletion, and grouping of equal
 * neighbouring messages by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dralevio.Common.Components;
using Dralevio.Common.LogMessages;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Common;
using SiteKiosk.Remote.Client;
using Xunit;

namespace Tests.Stores
{
	[Collection("Stores")]
	public class LogManagerTests
	{
		[Fact]
		public void TheConditionsOfTheConfigurationKeepMatchingMessagesOutOfTheLog()
		{
			using (var k_Client = new RunningClient())
			{
				var k_Log = k_Client.Find<IMessageLog>();
				var k_Written = new List<string>();
				k_Log.MessageWritten += m => k_Written.Add(m.Text);
				// The Warning condition for facility Noisy keeps out the Noisy error as well as
				// the warning, but not the notification. The "^secret" condition also keeps out
				// "Secret text", so the test expects that match to ignore case.
				k_Client.Locator.GetConfigurationManager().GetConfiguration("Main").SetElement("LogManager", new LogManagerSettings
				{
					DisabledMessages = new List<LogMessageCondition>
					{
						new LogMessageCondition { Type = 9 },
						new LogMessageCondition { Level = LogMessageCondition.LogLevel.Warning, Facility = "Noisy" },
						new LogMessageCondition { Text = "^secret" }
					}
				});

				k_Log.Write(9, e_LogLevel.Error, "Any", "type 9", null);
				k_Log.Warning(1, "Noisy", "noisy warning", null);
				k_Log.Error(1, "Noisy", "noisy error", null);
				k_Log.Notification(1, "Noisy", "noisy notification", null);
				k_Log.Notification(1, "Other", "Secret text", null);
				k_Log.Warning(1, "Other", "kept warning", null);

				Assert.Equal(new[] { "noisy notification", "kept warning" }, k_Written);
				// Stored messages come back newest first, the reverse of the order in which
				// MessageWritten saw them.
				Assert.Equal(new[] { "kept warning", "noisy notification" },
					k_Client.Find<ILogManager>().GetMessages(null, m => m.Type == 1 || m.Type == 9, false, out _, out _).Select(m => m.Text));
			}
		}

		[Fact]
		public void TheOldestMessagesGoPastTheLimitAndEqualNeighboursOfSomeTypesAreGrouped()
		{
			string s_File = BlackboardTests.NewFile("log");
			using (var k_Log = new k_LogManager(((IDbFactoryCreator)new DbFactoryCreator()).Create(), s_File, 20, "Test"))
			{
				for (int i = 0; i < 30; i++)
					k_Log.Notification(1, "F", "m" + i, null);
				k_Log.FlushCache(true);
				// Thirty messages were written and the limit of 20 keeps only the newest.
				Assert.Equal(20, k_Log.MessageCount);
				IEnumerable<ILogMessage> k_Newest = k_Log.GetNewestMessages(3, out long? l_First, out long? l_Last);
				// The third entry summarises older messages. Splitting at " with" drops the rest
				// of its text, so only the leading count is compared.
				Assert.Equal(new[] { "m28", "m29", "11 older system log messages" }, k_Newest.Select(m => m.Text.Split(new[] { " with" }, StringSplitOptions.None)[0]));
				// First and last ids differ by 2, so the three entries span consecutive ids.
				Assert.Equal(l_First + 2, l_Last);

				Assert.Equal(11, k_Log.LimitMessagesTo(10, 2));
				// Because the listing is newest first, its last entry is the oldest message left
				// after LimitMessagesTo.
				Assert.Equal("m22", k_Log.GetMessages(null, null, false, out _, out _).Last().Text);

				Assert.True(k_Log.DeleteMessages(long.MinValue, long.MaxValue) > 0);
				Assert.Equal(0, k_Log.MessageCount);
				// Three equal NetError messages followed by a different one, written so grouping
				// has neighbours to merge.
				foreach (string s_Text in new[] { "down", "down", "down", "up" })
					k_Log.Write((short)e_LogMessageType.NetError, e_LogLevel.Error, "Net", s_Text, null);
				k_Log.Notification(1, "F", "same", null);
				k_Log.Notification(1, "F", "same", null);
				ILogMessage[] k_Grouped = k_Log.GetMessages(null, null, true, out _, out _).ToArray();
				// The three "down" messages merge into one, whose text and LOG_UP_COUNT parameter
				// carry the count 3. The two equal type-1 "same" notifications stay apart, so
				// grouping depends on the message type.
				Assert.Equal(new[] { "same", "same", "up", "[LOG_UP_COUNT=3] down" }, k_Grouped.Select(m => m.Text));
				Assert.Equal("3", k_Grouped[3].Parameters["LOG_UP_COUNT"]);
			}
		}
	}
}
