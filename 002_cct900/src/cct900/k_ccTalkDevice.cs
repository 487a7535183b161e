using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using whCcTalkCommunication;

namespace cct900
{
    /// <summary>
    /// Every notification carries a severity, so a receiver can filter by comparing the numeric
    /// level.
    /// </summary>
    public delegate void NotifyMessageDelegate( String as_Message, e_LogLevel ae_Level );
    public delegate void NotifyCoinAcceptedDelegate( int ai_CoinIndex, k_ccTalkDevice ak_ccTalkDevice );
    public delegate void NotifyCoinEscrowedDelegate( int ai_CoinIndex, k_ccTalkDevice ak_ccTalkDevice );
    public delegate void NotifyCoinRejectedDelegate( int ai_CoinIndex, k_ccTalkDevice ak_ccTalkDevice );
    public delegate void NotifyNoteAcceptedDelegate( int ai_NoteIndex, k_ccTalkDevice ak_ccTalkDevice );
    public delegate void NotifyNoteEscrowedDelegate( int ai_NoteIndex, k_ccTalkDevice ak_ccTalkDevice );
    public delegate void NotifyNoteRejectedDelegate( int ai_NoteIndex, k_ccTalkDevice ak_ccTalkDevice );
    public delegate void NotifyPeripheralsDelegate( whCcTalkCommunication.whSelPollResponse ae_PollResponse );

    /// <summary>
    /// Levels are spaced ten apart and ascend with severity, so "at least Warning" is a plain
    /// comparison (level &gt;= 30).
    /// </summary>
    public enum e_LogLevel : int
    {
        Noise      =  0,
        Debug      = 10,
        Info       = 20,
        Warning    = 30,
        Error      = 40,
        FatalError = 50,
    }
}
