/*
 * Holds one watchdog rule from configuration: its name, application, interval in milliseconds,
 * session-command flag, and four lists of k_ActionConfiguration (failure, preparation, success and
 * test). ReadXml and WriteXml hand the object to k_ConfigurationElementProcessor rather than
 * handling elements themselves. As a result, the .NET XmlSerializer and the configuration reader
 * both go through the same attribute-driven mapping.
 */
using System;
using System.Collections.Generic;
using Dralevio.Configuration;
using System.Xml.Serialization;
using System.Xml;
using Dralevio.Configuration.ReaderWriter;

namespace Dralevio.Longinus.Client.Monitoring.Watchdog
{
    [ConfigurationElement]
    public class k_RuleConfiguration : IXmlSerializable
    {
        private string ms_Name;
        private string ms_ApplicationName;
        private int mi_IntervalInMs;
        private bool mb_SendSessionsCommands;

        /// <summary>
        /// The four action lists start null and are set only by assignment, so callers must allow
        /// for null in any section.
        /// </summary>
        private List<k_ActionConfiguration> mk_FailureActions;
        private List<k_ActionConfiguration> mk_PreparationActions;
        private List<k_ActionConfiguration> mk_TestActions;
        private List<k_ActionConfiguration> mk_SuccessActions;

        [ConfigurationProperty( "Name" )]
        public string Name
        {
            get { return ms_Name; }
            set { ms_Name = value; }
        }


        [ConfigurationProperty( "ApplicationName" )]
        public string ApplicationName
        {
            get { return ms_ApplicationName; }
            set { ms_ApplicationName = value; }
        }

        
        /// <summary>
        /// This is the only property marked IsRequired. Its backing field is an int, so an instance
        /// built in code without setting it holds 0.
        /// </summary>
        [ConfigurationProperty( "IntervalInMs", IsRequired = true )]
        public int IntervalInMs
        {
            get { return mi_IntervalInMs; }
            set { mi_IntervalInMs = value; }
        }

        
        [ConfigurationProperty( "SendSessionCommands" )]
        public bool SendSessionCommands
        {
            get { return mb_SendSessionsCommands; }
            set { mb_SendSessionsCommands = value; }
        }

        [ConfigurationProperty( "FailureActions" )]
        [ConfigurationList("Action")]
        public List<k_ActionConfiguration> FailureActions
        {
            get { return mk_FailureActions; }
            set { mk_FailureActions = value; }
        }

        [ConfigurationProperty( "PreparationActions" )]
        [ConfigurationList("Action")]
        public List<k_ActionConfiguration> PreparationActions
        {
            get { return mk_PreparationActions; }
            set { mk_PreparationActions = value; }
        }

        [ConfigurationProperty( "SuccessActions" )]
        [ConfigurationList("Action")]
        public List<k_ActionConfiguration> SuccessActions
        {
            get { return mk_SuccessActions; }
            set { mk_SuccessActions = value; }
        }

        [ConfigurationProperty( "TestActions" )]
        [ConfigurationList("Action")]
        public List<k_ActionConfiguration> TestActions
        {
            get { return mk_TestActions; }
            set { mk_TestActions = value; }
        }


        /// <summary>
        /// IXmlSerializable expects null here; no schema is described.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml( XmlReader ak_Reader )
        {
            // Wraps the framework reader so the processor can read it element by element.
            k_XmlElementReader lk_Reader = new k_XmlElementReader( ak_Reader );
            // The processor is built from GetType(), the runtime type, so a derived class is
            // mapped with its own properties. Read then fills this existing instance.
            k_ConfigurationElementProcessor lk_Processor = new k_ConfigurationElementProcessor( this.GetType(), null );
            lk_Processor.Read( this, lk_Reader );
        }

        public void WriteXml( XmlWriter ak_Writer )
        {
            // Same setup as ReadXml, writing through k_XmlElementWriter, so reading and writing
            // share one mapping.
            k_ConfigurationElementProcessor lk_Processor = new k_ConfigurationElementProcessor( this.GetType(), null );
            k_XmlElementWriter lk_Writer = new k_XmlElementWriter( ak_Writer );
            lk_Processor.Write( this, lk_Writer );
        }
    }
}
