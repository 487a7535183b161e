/*
 * Buffers log messages in memory and stores each one as an XML fragment in a single-table file
 * database, trimming the oldest rows when a limit is exceeded. Write drops messages that match a
 * configured condition, appends the rest to a pending list under fk_Lock and raises MessageCount
 * at once. A flush is then queued on the thread pool once 100 messages are pending or five seconds
 * have passed. FlushCache inserts the pending messages as rows whose autoincrement NUMBER is their
 * sequence number. Every read and delete flushes first, so queries see buffered messages. fk_Lock
 * serialises use of the one connection and the pending list, and Dispose flushes before releasing
 * the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using NLog;
using Dralevio.Common.FileSystem;
using Dralevio.Common.LogMessages;
using Dralevio.Data;
using Dralevio.Longinus.Common;
using Microsoft;
using DbCommandFactoryExt = Dralevio.Data.k_DataExt;

namespace Dralevio.Longinus.Client
{
   public sealed class k_LogManager : ILogManager, Service.IMessageLogService
   {
      #region Static Fields

      /// <summary>
      /// Logs this class's own failures, such as serialization errors and rejected inserts, so they
      /// never go back into the message store itself.
      /// </summary>
      private static readonly Logger sk_Logger = LogManager.GetCurrentClassLogger();

      /// <summary>
      /// Fragment conformance lets the writer emit a lone LogMessage element without an XML
      /// declaration, which is the exact shape stored in the MESSAGE column.
      /// </summary>
      private static readonly XmlWriterSettings sk_XmlWriterSettings =
         new XmlWriterSettings
         {
            ConformanceLevel = ConformanceLevel.Fragment,
            Encoding = new UTF8Encoding(false, false)
         };

      #endregion

      #region Instance Fields

      /// <summary>
      /// Guards fk_Conn, fk_Messages and MessageCount. The C# lock is reentrant, which matters
      /// because FlushCache holds it while calling fo_UpdateMessageCount, fo_DeleteOldestMessages
      /// and, through them, Write, and each of these locks it again.
      /// </summary>
      private readonly object fk_Lock = new object();

      /// <summary>
      /// Null means no filtering. Otherwise Write discards a message as soon as any condition
      /// matches it.
      /// </summary>
      private List<LogMessageCondition> fk_Conditions;
      private DbProviderFactory fk_DbFactory;
      private DbConnection fk_Conn;
      /// <summary>
      /// Kept so that a failed initialization can back up, delete and recreate the database file.
      /// </summary>
      private string fs_LogDbFullName;
      /// <summary>
      /// Row limit that FlushCache(true) enforces after inserting.
      /// </summary>
      private int fi_MaximumMessages;
      private string fs_DefaultFacility;
      /// <summary>
      /// Messages accepted by Write but not yet inserted. FlushCache clears the list after each
      /// pass, including messages whose insert failed.
      /// </summary>
      private List<ILogMessage> fk_Messages;
      /// <summary>
      /// Time of the last flush, or of the last queued flush. Write compares it with
      /// sk_MaximumEntryAge to decide when to queue one.
      /// </summary>
      private long fl_LastFlushUtcTicks = DateTime.UtcNow.Ticks;
      private static readonly TimeSpan sk_MaximumEntryAge = TimeSpan.FromSeconds(5);
      #endregion

      #region Construction

      public k_LogManager(DbProviderFactory dbFactory, string as_LogDbFullName, int ai_MaximumMessages,
         string as_DefaultFacility)
      {
         Requires.NotNull(dbFactory, "as_DbFactory");

         fs_LogDbFullName = as_LogDbFullName;
         // The database file path is placed straight into the provider connection string, together
         // with write-ahead journaling, a page cache size and a busy timeout.
         fo_Initialize(dbFactory, "Data Source=" + as_LogDbFullName + ";Journal Mode=WAL;Cache Size=4000;Busy Timeout=10000", ai_MaximumMessages, as_DefaultFacility);
      }

      #endregion

      #region Construction and Destruction Helpers

      /// <summary>
      /// Produces one LogMessage element as a string, or null when serialization throws.
      /// fk_CreateInsertCommand passes that null on as a missing command.
      /// </summary>
      private static string fs_ToXml(k_LogMessage ak_Message)
      {
         using (StringWriter lk_StringWriter = new StringWriter())
         {
            using (XmlWriter lk_Writer = XmlWriter.Create(lk_StringWriter, sk_XmlWriterSettings))
            {
               try
               {
                  lk_Writer.WriteStartElement("LogMessage");
                  LogMessageXml.WriteLogMessage(ak_Message, lk_Writer);
                  lk_Writer.WriteEndElement();
                  // The writer buffers its output, so it must be flushed before the StringWriter
                  // contents are read.
                  lk_Writer.Flush();
                  return lk_StringWriter.ToString();
               }
               catch (Exception lk_Ex)
               {
                  sk_Logger.Info(lk_Ex, "k_LogManager::fs_ToXml failed! Exception: {0}", lk_Ex.Message);
                  return null;
               }
            }
         }
      }

      /// <summary>
      /// Reverses fs_ToXml. Read moves the reader onto the LogMessage element before LogMessageXml
      /// parses it. Unparsable content yields null, and the readers either skip that row or
      /// substitute an empty message.
      /// </summary>
      private static ILogMessage fk_FromXml(string as_Content)
      {
         using (StringReader lk_StringReader = new StringReader(as_Content))
         {
            using (XmlReader lk_Reader = XmlReader.Create(lk_StringReader))
            {
               try
               {
                  lk_Reader.Read();
                  return LogMessageXml.ReadLogMessage(lk_Reader);
               }
               catch (Exception lk_Ex)
               {
                  sk_Logger.Info(lk_Ex, "k_LogManager::fk_FromXml failed! Exception: {0}", lk_Ex.Message);
                  return null;
               }
            }
         }
      }

      /// <summary>
      /// The order matters: the table must exist before the count query, and
      /// fo_UpdateLastMessageTime runs a select through GetNewestMessages, so it comes last.
      /// </summary>
      private void fo_Initialize(DbProviderFactory as_DbFactory, string as_DbConnectionString, int ai_MaximumMessages,
         string as_DefaultFacility)
      {
         fk_DbFactory = as_DbFactory;
         fk_Conn = fk_DbFactory.CreateConnection();
         fk_Conn.ConnectionString = as_DbConnectionString;
         fi_MaximumMessages = ai_MaximumMessages;
         fs_DefaultFacility = as_DefaultFacility;
         fk_Messages = new List<ILogMessage>();

         try
         {
            fk_Conn.Open();
            fo_CreateDb();
            fo_UpdateMessageCount();
            fo_UpdateLastMessageTime();
         }
         catch (Exception lk_Ex)
         {
            // Recovery happens only when a file path is known. The file is handed to k_FileBackup
            // and deleted, then a fresh schema is created. MessageCount keeps its default of zero,
            // which matches the empty table. An exception during recovery propagates to the
            // constructor's caller.
            if (!string.IsNullOrEmpty(fs_LogDbFullName))
            {
               fk_Conn.Close();

               new k_FileBackup(fs_LogDbFullName, 5).Write(new byte[] { });
               File.Delete(fs_LogDbFullName);

               fk_Conn.Open();
               fo_CreateDb();
               fo_UpdateLastMessageTime();

               sk_Logger.Warn("A new database {0} was created because of failure {1}.", fs_LogDbFullName,
                  lk_Ex.Message);
            }
            else
            {
               // A plain throw rethrows the original exception with its stack trace intact.
               throw;
            }
         }
      }

      #endregion

      #region Methods

      /// <summary>
      /// fk_Conn is checked before the lock and again inside it because Dispose nulls it under the
      /// same lock. When nothing is pending the method returns early, and fl_LastFlushUtcTicks is
      /// not updated.
      /// </summary>
      public void FlushCache(bool ab_LimitMessages)
      {
         if (fk_Conn == null)
         {
            return;
         }

         lock (fk_Lock)
         {
            if (fk_Conn == null)
            {
               return;
            }

            if (fk_Messages.Count == 0)
            {
               return;
            }

            bool lb_CreateDb = false;

            // Each message is inserted by its own command. A failure is logged and flagged, and
            // the loop goes on with the remaining messages.
            foreach (ILogMessage lk_Message in fk_Messages)
            {
               try
               {
                  // A message that cannot be serialized yields a null command. Calling
                  // ExecuteNonQuery on it then throws, and the catch below handles that like any
                  // other failed insert.
                  using (DbCommand lk_Cmd = fk_CreateInsertCommand((k_LogMessage)lk_Message))
                  {
                     if (lk_Cmd.ExecuteNonQuery() == 0)
                     {
                        throw new DataException("A row was not inserted into the DB.");
                     }
                  }
               }
               catch (Exception lk_Ex)
               {
                  sk_Logger.Warn(lk_Ex, "k_LogManager: message '{0}' not stored: {1}", lk_Message.Text, lk_Ex.Message);
                  lb_CreateDb = true;
               }
            }

            // Failed messages are dropped here as well and are not retried on a later flush.
            fk_Messages.Clear();

            // Write already counted every pending message. If any insert failed, that count is too
            // high, so it is rebuilt from the table plus the now-empty pending list.
            if (lb_CreateDb)
            {
               fo_UpdateMessageCount();
            }

            // Example: with limit 1000 and 1005 stored, 1005 - 1000 + 1 = 6 rows would be deleted.
            // The minimum of 10 raises that to 10, and the cap against MessageCount leaves it at
            // 10, so 995 rows remain.
            if (ab_LimitMessages && MessageCount > fi_MaximumMessages)
            {
               int li_ToSelect = MessageCount - fi_MaximumMessages + 1;
               li_ToSelect = Math.Max(li_ToSelect, 10); // avoid to small sets; they waste time
               li_ToSelect = Math.Min(li_ToSelect, MessageCount); // just to be safe
               fo_DeleteOldestMessages(li_ToSelect);
            }
         }

         fl_LastFlushUtcTicks = DateTime.UtcNow.Ticks;
      }

      /// <summary>
      /// Replaces the list reference in one step. Write reads fk_Conditions without taking the
      /// lock.
      /// </summary>
      internal void SetConditions(List<LogMessageCondition> ak_Conditions)
      {
         fk_Conditions = ak_Conditions;
         sk_Logger.Info("Configured {0} conditions for log message filtering", ak_Conditions?.Count ?? 0);
      }

      internal void ClearConditions()
      {
         fk_Conditions = null;
      }
      /// <summary>
      /// The result is the table row count plus any still-pending messages, so MessageCount stays
      /// comparable with what Write increments.
      /// </summary>
      private void fo_UpdateMessageCount()
      {
         int li_Count = 0;

         DbDataReader lk_Reader;

         DbCommand lk_Cmd = fk_CreateCountCommand();
         lock (fk_Lock)
         {
            // in order to execute two commands in parallel the two data readers must be
            // created using CommandBehavior.SingleResult
            
            lk_Reader = lk_Cmd.ExecuteReader(CommandBehavior.SingleResult);

            using (lk_Reader)
            {
               // COUNT(*) always returns exactly one row, so the result of Read is not checked.
               lk_Reader.Read();
               li_Count += lk_Reader.GetInt32(0);
            }

            li_Count += fk_Messages.Count;

            fo_SetMessageCount(li_Count);
         }
      }

      /// <summary>
      /// Asks GetNewestMessages for a single message, which flushes first. If the table is empty,
      /// or its newest row cannot be parsed, no message comes back. In that case the time is set to
      /// now, and the flag makes TryGetLastMessageTime report that no time is known.
      /// </summary>
      private void fo_UpdateLastMessageTime()
      {
         IEnumerable<ILogMessage> lk_NewestMessages =
            GetNewestMessages(1, out long? li_FirstRetrieved, out long? li_LastRetrieved);
         ILogMessage lk_NewestMessage = lk_NewestMessages.FirstOrDefault();

         if (lk_NewestMessage == null)
         {
            dt_LastMessageTime = DateTime.UtcNow;
            bo_HasLastMessageTime = false;
         }
         else
         {
            bo_HasLastMessageTime = true;
            dt_LastMessageTime = lk_NewestMessage.UtcTime;
         }
      }

      private DbCommand fk_CreateCommand(string as_CommandText)
      {
         DbCommand lk_Cmd = fk_DbFactory.CreateCommand();
         lk_Cmd.CommandText = as_CommandText;
         lk_Cmd.Connection = fk_Conn;
         return lk_Cmd;
      }

      private DbParameter fk_CreateParameter(DbType ak_DbType, object ak_Value)
      {
         DbParameter lk_Param = fk_DbFactory.CreateParameter();
         lk_Param.DbType = ak_DbType;
         lk_Param.Value = ak_Value;
         return lk_Param;
      }

      /// <summary>
      /// AUTOINCREMENT gives NUMBER strictly increasing values that are never reused after
      /// deletion, so NUMBER order is insertion order. The delete and select commands rely on this.
      /// </summary>
      private void fo_CreateDb()
      {
         DbCommandFactoryExt.ExecuteNonQuery(fk_Conn,
            @"CREATE TABLE IF NOT EXISTS [LOG] ([NUMBER] INTEGER PRIMARY KEY AUTOINCREMENT, [MESSAGE] TEXT)");
         DbCommandFactoryExt.ExecuteNonQuery(fk_Conn, @"CREATE INDEX IF NOT EXISTS [NUMBERINDEX] ON [LOG] ([NUMBER])");
      }

      private DbCommand fk_CreateCountCommand()
      {
         return DbCommandFactoryExt.CreateCommand(fk_Conn, @"SELECT COUNT(*) FROM [LOG]");
      }

      private DbCommand fk_CreateDeleteMessagesCommand(long al_FromSequenceNumber, long al_ToSequenceNumber)
      {
         // Both bounds are inclusive.
         DbCommand lk_Cmd = DbCommandFactoryExt.CreateCommand(fk_Conn, @"DELETE FROM [LOG] WHERE [NUMBER]>=? AND [NUMBER]<=?");
         lk_Cmd.AddParameter(al_FromSequenceNumber);
         lk_Cmd.AddParameter(al_ToSequenceNumber);
         return lk_Cmd;
      }

      private DbCommand fk_CreateSelectMessagesCommand(int ai_MaxMessages)
      {
         // Newest rows come first. The LIMIT parameter caps how many are returned.
         DbCommand lk_Cmd = DbCommandFactoryExt.CreateCommand(fk_Conn, @"SELECT [NUMBER], [MESSAGE] FROM [LOG] ORDER BY [NUMBER] DESC LIMIT ?");
         lk_Cmd.AddParameter(ai_MaxMessages);
         return lk_Cmd;
      }

      private DbCommand fk_CreateSelectMessagesByTypesCommand(int ai_MaxMessages)
      {
         // GetMessages passes -1 here when it must filter the rows itself or has no maximum. It
         // then enforces the maximum in its own read loop.
         DbCommand lk_Cmd = DbCommandFactoryExt.CreateCommand(fk_Conn, @"SELECT [NUMBER], [MESSAGE] FROM [LOG] ORDER BY [NUMBER] DESC LIMIT ?");
         lk_Cmd.AddParameter(ai_MaxMessages);
         return lk_Cmd;
      }

      private DbCommand fk_CreateInsertCommand(k_LogMessage ak_Message)
      {
         string ls_XmlContent = fs_ToXml(ak_Message);

         if (ls_XmlContent == null)
         {
            return null;
         }

         DbCommand lk_Cmd = DbCommandFactoryExt.CreateCommand(fk_Conn, @"INSERT INTO [LOG] ([MESSAGE]) VALUES (?)");
         lk_Cmd.AddParameter(ls_XmlContent);
         return lk_Cmd;
      }

      private DbCommand fk_CreateGetOldestMessageCommand(int ai_Count)
      {
         // Picks the lowest row whose NUMBER is at least MIN(NUMBER) plus the offset. The offset
         // is a distance in sequence numbers, not a row position. Example: with the oldest row at
         // 50, an offset of 0 selects 50 and an offset of 9 selects the first row at or above 59.
         DbCommand lk_Cmd = DbCommandFactoryExt.CreateCommand(fk_Conn, @"SELECT [NUMBER], [MESSAGE] FROM [LOG] WHERE [NUMBER] >= ((SELECT MIN([NUMBER]) FROM [LOG])+?) ORDER BY [NUMBER] ASC LIMIT 1");
         lk_Cmd.AddParameter(ai_Count);
         return lk_Cmd;
      }

      /// <summary>
      /// Finds the oldest sequence number and the one ai_Count - 1 above it, then deletes that
      /// inclusive range. With contiguous numbers, ai_Count = 10 and the oldest at 50, rows 50 to
      /// 59 are removed. The message text of both end rows is read for the summary entry that is
      /// written afterwards.
      /// </summary>
      private int fo_DeleteOldestMessages(int ai_Count)
      {
         DbDataReader lk_Reader, lk_Reader2;
         long ll_FirstSequenceNumber;
         long ll_LastSequenceNumber;
         ILogMessage lk_FirstMessage, lk_LastMessage;

         using (DbCommand lk_GetFirst = fk_CreateGetOldestMessageCommand(0))
         {
            lock (fk_Lock)
            {
               lk_Reader = lk_GetFirst.ExecuteReader(CommandBehavior.SingleResult);
               using (lk_Reader)
               {
                  lk_Reader.Read();
                  ll_FirstSequenceNumber = lk_Reader.GetInt64(0);
                  lk_FirstMessage = fk_FromXml(lk_Reader.GetString(1));
                  // An unparsable row is replaced by an empty message so that its UtcTime can
                  // still be used in the summary text.
                  lk_FirstMessage = lk_FirstMessage ?? new k_LogMessage();
               }
            }
         }


         using (DbCommand lk_GetLast = fk_CreateGetOldestMessageCommand(ai_Count - 1))
         {
            lock (fk_Lock)
            {
               lk_Reader2 = lk_GetLast.ExecuteReader(CommandBehavior.SingleResult);
               using (lk_Reader2)
               {
                  lk_Reader2.Read();
                  ll_LastSequenceNumber = lk_Reader2.GetInt64(0);
                  lk_LastMessage = fk_FromXml(lk_Reader2.GetString(1));
                  lk_LastMessage = lk_LastMessage ?? new k_LogMessage();
               }
            }
         }

         // DeleteMessages flushes first. When called from FlushCache the pending list is already
         // empty, so that inner flush returns at once.
         int li_AffectedRecords = DeleteMessages(ll_FirstSequenceNumber, ll_LastSequenceNumber);
         if (li_AffectedRecords > 0)
         {
            var ls_LogText = string.Format(@"{0} older system log messages with timestamp {1}-{2}", li_AffectedRecords, lk_FirstMessage.UtcTime, lk_LastMessage.UtcTime);
            // The summary goes through Write like any other message. It becomes pending, raises
            // MessageCount, and is stored by a later flush. Inside FlushCache the reentrant lock
            // lets Write take fk_Lock again.
            Error((short)e_LogMessageType.TaskCompleted, sKioskMonClientFacilities.DbMaintenance, ls_LogText, new Dictionary<string, string>());
         }

         return li_AffectedRecords;
      }

      /// <summary>
      /// Gets the message count.
      /// </summary>
      /// <value>The message count.</value>
      /// <remarks>
      /// Caller must guarantee thread safety.
      /// </remarks>
      public int MessageCount { get; private set; }

      /// <summary>
      /// Sets the new message count and updates the LogManager.MessageCount property.
      /// </summary>
      /// <remarks>
      /// Caller must guarantee thread safety.
      /// </remarks>
      private void fo_SetMessageCount(int ai_MessageCount)
      {
         MessageCount = ai_MessageCount;
      }

      /// <summary>
      /// Deletes a range of sequence numbers from the selected LogURI.
      /// </summary>
      /// <param name="al_FromSequenceNumber">Low sequence number.</param>
      /// <param name="al_ToSequenceNumber">High sequence number.</param>
      /// <returns>Returns the number of deleted records.</returns>
      public int DeleteMessages(long al_FromSequenceNumber, long al_ToSequenceNumber)
      {
         // Pending messages are stored first, so the range can match them and MessageCount stays
         // consistent after the subtraction.
         FlushCache(false);
         int li_AffectedRecords = -1;

         using (DbCommand lk_Cmd = fk_CreateDeleteMessagesCommand(al_FromSequenceNumber, al_ToSequenceNumber))
         {
            try
            {
               lock (fk_Lock)
               {
                  li_AffectedRecords = lk_Cmd.ExecuteNonQuery();
                  // The count is reduced by the rows actually removed. If the delete throws, the
                  // count is rebuilt from the table and the method returns -1.
                  fo_SetMessageCount(MessageCount - li_AffectedRecords);
               }
            }
            catch
            {
               fo_UpdateMessageCount();
            }
         }

         return li_AffectedRecords;
      }

      /// <summary>
      /// Gets the latest messages of the selected LogURI.
      /// </summary>
      /// <param name="ai_MaxMessages">Maximum number of messages to retrieve.</param>
      /// <param name="al_FirstSequenceNumber">Sequence id of the last message returned. This can
      /// be used to retrieve the following messages in subsequent calls.</param>
      /// <param name="al_LastSequenceNumber">Sequence id of the last message returned. This can
      /// be used to detect new messages in subsequent calls.</param>
      /// <returns>Returns an array containing a maximum of ai_MaxMessages messages in
      /// descending order. The first element in the array will have the highest timestamp.</returns>
      public IEnumerable<ILogMessage> GetNewestMessages(int ai_MaxMessages, out long? al_FirstSequenceNumber,
         out long? al_LastSequenceNumber)
      {
         // Flushes first so that messages still in the buffer are included.
         FlushCache(false);

         var lk_Messages = new List<ILogMessage>();
         al_FirstSequenceNumber = null;
         al_LastSequenceNumber = null;

         using (DbCommand lk_Cmd = fk_CreateSelectMessagesCommand(ai_MaxMessages))
         {
            try
            {
               lock (fk_Lock)
               {
                  using (DbDataReader lk_Reader = lk_Cmd.ExecuteReader())
                  {
                     while (lk_Reader.Read())
                     {
                        ILogMessage lk_Message =fk_FromXml(lk_Reader.GetString(1));

                        if (lk_Message != null)
                        {
                           var ll_SequenceNumber = lk_Reader.GetInt64(0);
                           // Rows arrive newest first. The first parsed row sets
                           // al_LastSequenceNumber, the highest number, and each later row
                           // overwrites al_FirstSequenceNumber, ending at the lowest. Example: for
                           // rows 120, 119 and 118, Last is 120 and First is 118.
                           al_LastSequenceNumber = al_LastSequenceNumber ?? ll_SequenceNumber;
                           al_FirstSequenceNumber = ll_SequenceNumber;
                           lk_Messages.Add(lk_Message);
                        }
                     }
                  }
               }
            }
            catch (Exception e)
            {
               // A failure is only logged, and the messages read before it are still returned.
               sk_Logger.Debug(e, "GetNewestMessages failed! Exception: {0}", e.Message);
            }
         }

         // Reverse turns the descending read into ascending order, so the returned array starts
         // with the oldest of the retrieved messages.
         lk_Messages.Reverse();
         return lk_Messages.ToArray();
      }


      private DateTime dt_LastMessageTime;
      private bool bo_HasLastMessageTime;

      /// <summary>
      /// Returns false with DateTime.MinValue until a stored message has been found during
      /// initialization.
      /// </summary>
      public bool TryGetLastMessageTime(out DateTime lastMessageTime)
      {
         lastMessageTime = bo_HasLastMessageTime ? dt_LastMessageTime : DateTime.MinValue;
         return bo_HasLastMessageTime;
      }


      /// <summary>
      /// Gets the selected log client messages.
      /// </summary>
      /// <param name="maxMessages">Maximum number of messages to retrieve.</param>
      /// <param name="predicate">A function to test each message for a condition.</param>
      /// <param name="groupEqualMessages">Group equal messages which are next to each other into one (timestamp is ignored)</param>
      /// <param name="al_FirstSequenceNumber">Sequence id of the last message returned. This can be used to retrieve the following messages in subsequent calls.</param>
      /// <param name="al_LastSequenceNumber">Sequence id of the last message returned. This can
      /// be used to detect new messages in subsequent calls.</param>
      /// <returns>Returns an array containing a maximum of ai_MaxMessages messages in
      /// descending order. The first element in the array will have the highest timestamp.</returns>
      public IEnumerable<ILogMessage> GetMessages(int? maxMessages, Predicate<ILogMessage> predicate, bool groupEqualMessages, out long? al_FirstSequenceNumber, out long? al_LastSequenceNumber)
      {
         FlushCache(false);
         
         al_FirstSequenceNumber = null;
         al_LastSequenceNumber = null;

         // The limit is pushed into SQL only when there is no predicate. With a predicate,
         // rejected rows must not use up the maximum. Example: maxMessages 50 and no predicate
         // gives LIMIT 50, while with a predicate the loop stops after 50 matches.
         using (DbCommand lk_Cmd = fk_CreateSelectMessagesByTypesCommand(maxMessages.HasValue && predicate == null ? maxMessages.Value : -1))
         {
            var lk_Messages = new List<k_LogMessage>();
            try
            {
               lock (fk_Lock)
               {
                  using (DbDataReader lk_Reader = lk_Cmd.ExecuteReader())
                  {
                     while (lk_Reader.Read() && (maxMessages == null || lk_Messages.Count < maxMessages))
                     {
                        ILogMessage lk_Message = fk_FromXml(lk_Reader.GetString(1));
                        if (lk_Message == null) continue;
                        long ll_SequenceNumber = lk_Reader.GetInt64(0);
                        // Unlike GetNewestMessages, al_FirstSequenceNumber here is the highest
                        // number, taken from the first row, and al_LastSequenceNumber is the
                        // lowest. Both also track rows that the predicate rejects.
                        al_FirstSequenceNumber = al_FirstSequenceNumber ?? ll_SequenceNumber;
                        al_LastSequenceNumber = ll_SequenceNumber;

                        if (predicate == null || predicate(lk_Message))
                        {
                           lk_Messages.Add((k_LogMessage)lk_Message);
                        }
                     }
                  }
               }
            }
            catch (Exception e)
            {
               sk_Logger.Debug(e, "GetMessages failed! Exception: {0}", e.Message);
            }

            // Without grouping, messages are returned newest first, in read order.
            if (!groupEqualMessages) return lk_Messages.ToArray();

            // group equal messages which are next to each other into one (ignore timestamp)

            k_LogMessage lk_LastMessage = null;
            // lk_Result stays null until the first pair of adjacent equal messages appears. If
            // none appears, the original list is returned unchanged.
            List<k_LogMessage> lk_Result = null;
            int li_Equals = 0;
            foreach (k_LogMessage lk_Msg in lk_Messages)
            {
               if (fb_AreDifferent(lk_LastMessage, lk_Msg))
               {

                  // Before any group exists, finished single messages are not added. They are
                  // either copied in later by TakeWhile or returned as part of lk_Messages.
                  if (lk_LastMessage != null)
                  {
                     var lk_LastResult = fk_AddMessageCountToTextAsNeeded(lk_LastMessage, li_Equals);
                     lk_Result?.Add(lk_LastResult);
                  }

                  lk_LastMessage = lk_Msg;
                  li_Equals = 1;
               }
               else
               {
                  li_Equals += 1;
                  if (lk_Result == null)
                  {
                     lk_Result = new List<k_LogMessage>(lk_Messages.Count);
                     // Seeds the result with every message that comes before the current group's
                     // first message. Example: for A, B, B, B, C with B groupable, the second B
                     // seeds [A], C then adds B with count 3, and the end adds C.
                     lk_Result.AddRange(lk_Messages.TakeWhile(msg => msg != lk_LastMessage));
                  }

               }
            }

            // Adds the last open group, which the loop leaves unfinished.
            if (lk_LastMessage != null)
            {
               var lk_LastResult = fk_AddMessageCountToTextAsNeeded(lk_LastMessage, li_Equals);
               lk_Result?.Add(lk_LastResult);
            }

            // With grouping on, the result is a List rather than an array.
            return lk_Result ?? lk_Messages;
         }
      }

      /// <summary>
      /// The merged message keeps the UtcTime of the group's first message, which is the newest
      /// because rows are read in descending order. Dictionary.Add throws if the message already
      /// has a LOG_UP_COUNT parameter.
      /// </summary>
      private static k_LogMessage fk_AddMessageCountToTextAsNeeded(k_LogMessage ak_Msg, int ai_Count)
      {
         Requires.NotNull(ak_Msg, "ak_Msg");

         if (ai_Count > 1)
         {
            var lk_Params = ak_Msg.Parameters == null
               ? new Dictionary<string, string>()
               : new Dictionary<string, string>(ak_Msg.Parameters);
            lk_Params.Add("LOG_UP_COUNT", ai_Count.ToString(CultureInfo.InvariantCulture));
            string ls_Text = fs_AddMessageCountToText(ak_Msg, ai_Count);
            return new k_LogMessage(ak_Msg.UtcTime, ak_Msg.LocalTime, ak_Msg.Type, ak_Msg.Level, ak_Msg.Facility, ls_Text,
               lk_Params);
         }
         return ak_Msg;
      }

      /// <summary>
      /// Grouping eligibility depends only on the type of the newer message, ak_Msg2. It must then
      /// match ak_Msg1 in type, level, facility and text, compared ordinally. Timestamps and
      /// parameters are ignored. Example: two adjacent NetError messages with the same text merge,
      /// but two Info messages of type None never do.
      /// </summary>
      private static bool fb_AreDifferent(k_LogMessage ak_Msg1, k_LogMessage ak_Msg2)
      {
         if (ak_Msg1 == null)
         {
            return true;
         }

         bool lb_AllowGroup = false;
         switch ((e_LogMessageType)ak_Msg2.Type)
         {
            case e_LogMessageType.MachineStartup:
            case e_LogMessageType.MachineTurnOn:
            case e_LogMessageType.NetError:
            case e_LogMessageType.DependencyFailure:
               lb_AllowGroup = true;
               break;
            case e_LogMessageType.ReplicationStarted:
               lb_AllowGroup = (ak_Msg2.Level == LogMessage.e_LogLevel_Error) && StringComparer.Ordinal.Equals(ak_Msg2.Facility, sKioskMonClientFacilities.Logagent);
               break;
            case e_LogMessageType.TaskStopped:
            case e_LogMessageType.None:
               lb_AllowGroup = (ak_Msg2.Level == LogMessage.e_LogLevel_Error) && StringComparer.Ordinal.Equals(ak_Msg2.Facility, "Http");
               break;
         }

         return !(lb_AllowGroup
                  && ak_Msg2.Type == ak_Msg1.Type
                  && ak_Msg2.Level == ak_Msg1.Level
                  && StringComparer.Ordinal.Equals(ak_Msg2.Facility, ak_Msg1.Facility)
                  && StringComparer.Ordinal.Equals(ak_Msg2.Text, ak_Msg1.Text));
      }

      /// <summary>
      /// For the two error types, the count marker goes right after the known prefix. Example:
      /// "Task stopped. ErrorCode=0x1F" with count 3 becomes "Task stopped. ErrorCode=0x
      /// [LOG_UP_COUNT=3] 1F". The prefix is matched ignoring case, and the original casing is kept
      /// because Substring copies it from the text. Other texts get the marker in front.
      /// </summary>
      private static string fs_AddMessageCountToText(
         k_LogMessage ak_Message, int ai_CountMessages)
      {
         static string fs_GetErrorTextStart(e_LogMessageType lk_type)
         {
            return (lk_type) switch
            {
               e_LogMessageType.TaskStopped => "Task stopped. ErrorCode=0x",
               e_LogMessageType.DependencyFailure => "Dependency task failed. ErrorCode=0x",
               _ => string.Empty
            };
         }

         Requires.NotNull(ak_Message, "ak_Message");
         // Counts below two would leave nothing to merge, so they are rejected.
         Requires.Range(ai_CountMessages > 1, "ai_CountMessages");
         string ls_ErrorTextStart = fs_GetErrorTextStart((e_LogMessageType)ak_Message.Type);
         int li_ErrorTextStart = ls_ErrorTextStart.Length;
         if (li_ErrorTextStart > 0)
         {
            int li_Index = ak_Message.Text.IndexOf(ls_ErrorTextStart, StringComparison.OrdinalIgnoreCase);
            if (li_Index >= 0)
            {
               return $"{ak_Message.Text.Substring(0, li_Index + li_ErrorTextStart)} [LOG_UP_COUNT={ai_CountMessages}] {ak_Message.Text.Substring(li_Index + li_ErrorTextStart)}";
            }
         }

         return $"[LOG_UP_COUNT={ai_CountMessages}] {ak_Message.Text}";
      }

      /// <summary>
      /// Deletes the oldest messages stored in the LogURI. Will return immediately if the current
      /// count does not exceed the maximum.
      /// </summary>
      /// <param name="messageCountLimit">The message count limit.</param>
      /// <param name="minimumCutSize">Minimum number of messages to delete.</param>
      public int LimitMessagesTo(int messageCountLimit, int minimumCutSize)
      {
         FlushCache(false);

         try
         {
            int li_MessageCount = MessageCount;
            if (li_MessageCount <= messageCountLimit)
            {
               return 0;
            }

            int li_Count = Math.Max(minimumCutSize, li_MessageCount - messageCountLimit + 1);

            return fo_DeleteOldestMessages(li_Count);
         }
         catch
         {
            return -1;
         }
      }

      #endregion

      #region Implementation of IDisposable

      /// <summary>
      /// Flushes with the row limit applied, then releases the connection under the lock. A second
      /// call finds fk_Conn null, so FlushCache returns early and nothing is disposed twice.
      /// </summary>
      public void Dispose()
      {
         FlushCache(true);

         lock (fk_Lock)
         {
            if (fk_Conn != null)
            {
               fk_Conn.Dispose();
               fk_Conn = null;
            }
         }
      }

      private void fo_VerifyNotDisposed()
      {
         // Write calls this first, so writing after Dispose fails instead of buffering messages
         // that could never be stored.
         Verify.NotDisposed(fk_Conn != null, "The log manager has been disposed.");
      }

      #endregion

      #region Notifications and Events

      /// <summary>
      /// Raised on the writing thread for each message that passes the condition filter, after it
      /// has been buffered but usually before it has been stored.
      /// </summary>
      public event LogMessageHandler MessageWritten;

      /// <summary>
      /// The short overloads use type None, the default facility and no parameters.
      /// </summary>
      public void Error(string as_Text)
      {
         Write((short)e_LogMessageType.None, e_LogLevel.Error, fs_DefaultFacility, as_Text, null);
      }

      public void Error(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters)
      {
         Write(aw_Type, e_LogLevel.Error, as_Facility, as_Text, ak_Parameters);
      }

      public void Notification(string as_Text)
      {
         Write((short)e_LogMessageType.None, e_LogLevel.Info, fs_DefaultFacility, as_Text, null);
      }

      public void Notification(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters)
      {
         Write(aw_Type, e_LogLevel.Info, as_Facility, as_Text, ak_Parameters);
      }

      public void Warning(string as_Text)
      {
         Write((short)e_LogMessageType.None, e_LogLevel.Warning, fs_DefaultFacility, as_Text, null);
      }

      public void Warning(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters)
      {
         Write(aw_Type, e_LogLevel.Warning, as_Facility, as_Text, ak_Parameters);
      }


      public void Write(short aw_Type, e_LogLevel ae_Level, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters)
      {
         // Stamps the message with the current UTC time.
         Write(DateTime.UtcNow, aw_Type, ae_Level, as_Facility, as_Text, ak_Parameters);
      }

      public void WriteWithDateTime(short aw_Type, DateTime ar_CreatedUtc, e_LogLevel ae_Level, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters)
      {
         Write(ar_CreatedUtc, aw_Type, ae_Level, as_Facility, as_Text, ak_Parameters);
      }

      public string DefaultFacility => fs_DefaultFacility;

      public IEnumerable<ILogMessage> LastMessages
      {
         // Reading this property always throws.
         get { throw new Exception("This method is obsolete!"); }
      }

      public void Write(DateTime created, short type, e_LogLevel logLevel, string facility, string text, IDictionary<string, string> parameters)
      {
         fo_VerifyNotDisposed();

         var lk_Message = new k_LogMessage(created, type, logLevel, facility, text, parameters);

         // Filtered messages are neither counted nor stored, and they do not raise MessageWritten.
         if (fk_Conditions != null && fk_Conditions.Any(c => c.IsMatched((int)lk_Message.Level, lk_Message.Type, lk_Message.Facility, lk_Message.Text)))
         {
            return;
         }

         lock (fk_Lock)
         {
            fk_Messages.Add(lk_Message);
            
            // MessageCount includes pending messages, so FlushCache only needs to correct it when
            // an insert fails.
            fo_SetMessageCount(MessageCount + 1);
         }

         // The age test only runs when a message is written. A lone message therefore stays
         // buffered until the next write, a read or Dispose. Resetting the timestamp before
         // queuing keeps writes within the next five seconds from queuing more flushes unless 100
         // messages are pending.
         if (fk_Messages.Count >= 100 || (DateTime.UtcNow.Ticks - fl_LastFlushUtcTicks) > sk_MaximumEntryAge.Ticks)
         {
            fl_LastFlushUtcTicks = DateTime.UtcNow.Ticks;
            ThreadPool.QueueUserWorkItem(_ =>
            {
               try
               {
                  FlushCache(true);
               }
               catch (Exception lk_Ex)
               {
                  // Exceptions are caught and logged here because an unhandled exception on a
                  // thread-pool thread would end the process.
                  sk_Logger.Warn(lk_Ex, "k_LogManager::FlushCache failed! Exception: {0}", lk_Ex.Message);
               }
            });
         }

         // Raised outside the lock, after buffering and after any flush has been queued.
         MessageWritten?.Invoke(lk_Message);
      }

      #endregion
   }
}
