/*
 * Describes a condition on a log message's level, type, facility and text, loadable from
 * configuration or XML attributes. Each setter records in a field mask whether its field is
 * watched, and clears that mark when the field is set back to its default. IsMatched tests only
 * the watched fields and requires all of them to match. The text is a regular expression compiled
 * on first use.
 */
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Dralevio.Configuration;

namespace Dralevio.Longinus.Client
{
    [ConfigurationElement]
    public partial class LogMessageCondition
    {
        public enum LogLevel : int
        {
            All = -1,
            Noise = 0,
            Debug = 10,
            Notification = 20,
            Warning = 30,
            Error = 40,
            FatalError = 50
        }

        public const short DefaultType = -1;
        public const LogLevel DefaultLevel = LogLevel.All;
        /// <summary>
        /// Type -1 and Level All mean the field is not watched.
        /// </summary>
        private short m_Type = DefaultType;
        private LogLevel m_Level = LogLevel.All;
        private ConditionFlags m_FieldMask;
        private string m_Facility;
        private string m_Text;
        private Regex m_TextExp;

        public LogMessageCondition()
        {            
        }

        [XmlAttribute]
        [ConfigurationProperty(DefaultValue = DefaultType)]
        public short Type 
        {
            get { return m_Type; }
            set 
            { 
                m_Type = value;
                SetWatchField(ConditionFlags.Type, value != DefaultType);
            }
        }

        [XmlAttribute]
        [ConfigurationProperty(DefaultValue = DefaultLevel)]
        public LogLevel Level
        {
            get { return m_Level; }
            set 
            {
                m_Level = value;
                SetWatchField(ConditionFlags.Level, value != LogLevel.All);
            }
        }

        [XmlAttribute]
        [ConfigurationProperty]
        public string Facility
        {
            get { return m_Facility; }
            set 
            { 
                m_Facility = value;
                SetWatchField(ConditionFlags.Facility, value != null);
            }
        }

        [XmlAttribute]
        [ConfigurationProperty]
        public string Text
        {
            get { return m_Text; }
            set 
            {
                m_Text = value;
                SetWatchField(ConditionFlags.Text, value != null); 
            }
        }

        [XmlIgnore]
        public Regex TextExp
        {
            get 
            {
                if (m_TextExp == null && m_Text != null)
                {
                    // Built lazily from Text as a compiled, case-insensitive regex, then reused on
                    // later calls.
                    m_TextExp = new Regex(m_Text, RegexOptions.Compiled | RegexOptions.IgnoreCase);
                }
                return m_TextExp; 
            }
            // Setting a regex also sets Text to its pattern and marks the text field watched.
            // Setting null keeps Text and the mark as they were, so the getter rebuilds the regex
            // from Text.
            set 
            {
                m_TextExp = value;
                if ( value != null )
                {
                    m_Text = value.ToString();
                    SetWatchField(ConditionFlags.Text, true);
                }
            }
        }

        void SetWatchField(ConditionFlags field, bool exists)
        {
            if (exists)
            {
                m_FieldMask = m_FieldMask | field;
            }
            else
            {
                // Clears only the given field's bit, working on byte-wide values of the mask.
                m_FieldMask = (ConditionFlags)((byte)m_FieldMask & (byte)(~(byte)field));
            }
        }

        /// <summary>
        /// A condition with no watched fields matches every message.
        /// </summary>
        public bool IsMatched(int level, int type, string facility, string text)
        {
            if ((m_FieldMask & ConditionFlags.Level) != 0)//watch level field
            {
                if (level != (int)m_Level)
                {
                    // Levels below Warning need an exact match, while Warning and above act as a
                    // minimum. A Warning condition matches levels 30 and 40 but not 20; a Debug
                    // condition matches only 10.
                    if (m_Level < LogLevel.Warning || level < (int)m_Level)
                    {
                        return false; //not match
                    }
                }
            }
            if ((m_FieldMask & ConditionFlags.Type) != 0)//watch type field
            {
                if (type != m_Type)
                {
                    return false; //not match
                }
            }            
            if ((m_FieldMask & ConditionFlags.Facility) != 0)//watch facility field
            {
                // Facility is compared with ordinal, case-sensitive string equality.
                if (facility != m_Facility)
                {
                    return false; //not match
                }
            }
            if ((m_FieldMask & ConditionFlags.Text) != 0)//watch text field
            {
                if (!TextExp.IsMatch(text))
                {
                    return false; //not match
                }
            }
            return true; //all is matched, return true
        }



    }
}
