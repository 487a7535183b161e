using System;
using Dralevio.Common.LogMessages;

namespace Dralevio.Longinus.Client.Monitoring
{
    /// <summary>
    /// The log manager is a service that caches log messages and provides them to clients
    /// for analysis purposes. 
    /// </summary>
    public interface ILogManager : IMessageLogWithTime
    {
        int MessageCount { get; }
        /// <summary>
        /// Takes the same long sequence numbers that the Get methods report.
        /// </summary>
        int DeleteMessages( long al_FromSequenceNumber, long al_ToSequenceNumber );
        DateTime GetLastMessageTime( out bool ab_MessageFound );
        /// <summary>
        /// The out sequence numbers are nullable, so callers must handle a result that carries no
        /// range.
        /// </summary>
        ILogMessage[] GetNewestMessages( int ai_MaxMessages, out long? al_FirstSequenceNumber, out long? al_LastSequenceNumber );
        ILogMessage[] GetMessages( int? ai_MaxMessages, Predicate<ILogMessage> ak_Predicate, out long? al_FirstSequenceNumber, out long? al_LastSequenceNumber );
        string[] GetMessagesXml( int? ai_MaxMessages, Predicate<ILogMessage> ak_Predicate, out long? al_FirstSequenceNumber, out long? al_LastSequenceNumber );
        int LimitMessagesTo( int ai_Messages, int ai_MinimumCutSize );
        void Start();
        void Stop();
    }
}
