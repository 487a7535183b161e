using System;
using System.Collections.Generic;
using Dralevio.Common.LogMessages;

namespace Dralevio.Longinus.Client
{
	/// <summary>
	/// The client's log messages kept in a database: written through IMessageLog(WithTime), read
	/// back newest first, limited and deleted by sequence number.
	/// </summary>
	public interface ILogManager : IMessageLogWithTime, IDisposable
	{
		int MessageCount { get; }
		int DeleteMessages(long al_FromSequenceNumber, long al_ToSequenceNumber);
		IEnumerable<ILogMessage> GetNewestMessages(int ai_MaxMessages, out long? al_FirstSequenceNumber, out long? al_LastSequenceNumber);
		IEnumerable<ILogMessage> GetMessages(int? maxMessages, Predicate<ILogMessage> predicate, bool groupEqualMessages, out long? al_FirstSequenceNumber, out long? al_LastSequenceNumber);
		bool TryGetLastMessageTime(out DateTime lastMessageTime);
		int LimitMessagesTo(int messageCountLimit, int minimumCutSize);
	}
}
