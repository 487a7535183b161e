/*
 * Converts a k_LogMessage to and from XML on an element the caller has already opened.
 * ReadLogMessage reads the time, timezone, type, level and facility attributes first, then walks
 * the child nodes for a text element and a parameters list. WriteLogMessage writes the same
 * attribute and element names that ReadLogMessage looks for. Missing attributes fall back to
 * defaults, but values that are present and malformed throw.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Dralevio.Common.LogMessages;

static class LogMessageXml {

    public static k_LogMessage ReadLogMessage( XmlReader reader ) {
        DateTime utcTime;
        {
            string utcTimeStr = reader.GetAttribute( "time" );
            // The parsed value is forced to UTC kind whatever kind the string carried; a missing
            // attribute uses the current time instead.
            utcTime = ( utcTimeStr != null
                ? DateTime.SpecifyKind( XmlConvert.ToDateTime( utcTimeStr, XmlDateTimeSerializationMode.RoundtripKind ), DateTimeKind.Utc )
                : DateTime.UtcNow );
        }

        DateTime LocalTime;
        {
            string sOffsetMinutesTimezone_sys = reader.GetAttribute( "timezone" );
            int offsetMinutesTimezone_sys = ( sOffsetMinutesTimezone_sys != null ? XmlConvert.ToInt16( sOffsetMinutesTimezone_sys ) : 0 );

            // The local time is the UTC time shifted by the offset in minutes, e.g. 10:00 UTC with
            // timezone 120 gives 12:00; no attribute means offset 0, and values outside the Int16
            // range throw.
            LocalTime = utcTime.AddMinutes( offsetMinutesTimezone_sys );
        }

        short type = 0;
        {
            String typeString = reader.GetAttribute( "type" );
            if ( null != typeString ) {
                type = XmlConvert.ToInt16( typeString );
            }
        }

        e_LogLevel level = e_LogLevel.Information;
        {
            String levelString = reader.GetAttribute( "level" );
            if ( null != levelString ) {
                // Enum.Parse is case-sensitive here and throws for a name that is not an
                // e_LogLevel member, so the value must match what WriteLogMessage writes with
                // ToString().
                level = (e_LogLevel) Enum.Parse( typeof(e_LogLevel), levelString );
            }
        }
        String? facility = reader.GetAttribute( "facility" );

        bool processed = reader.Read();

        string text = string.Empty;
        Dictionary <string, string>? parameters = null;
        while ( processed && reader.NodeType != XmlNodeType.EndElement ) {
            switch ( reader.Name ) {
                case "text":
                    text = reader.ReadElementContentAsString();
                    processed = true;
                    break;
                case "parameters":
                    // The subtree reader confines the parameter scan to this element; once it is
                    // disposed the outer reader is left at the end of the parameters element, so
                    // the single Read() below moves past it.
                    using ( XmlReader subTree = reader.ReadSubtree() ) {
                        bool subProcessed = subTree.ReadToDescendant( "parameter" );
                        while ( subProcessed ) {
                            subProcessed = false;

                            string? name = subTree.GetAttribute( "name" );
                            // Unnamed parameters are skipped. The dictionary is created on the
                            // first named parameter, so a message with none yields null
                            // parameters; a repeated name makes Dictionary.Add throw
                            // ArgumentException.
                            if ( !string.IsNullOrEmpty( name ) ) {
                                string value = string.Empty;
                                // An empty parameter element keeps value empty and leaves
                                // subProcessed false, so the scan advances with ReadToNextSibling;
                                // a non-empty one is consumed by ReadElementContentAsString, which
                                // already advances the reader.
                                if ( !subTree.IsEmptyElement ) {
                                    value = subTree.ReadElementContentAsString();

                                    // reader is positioned behind element. We need to figure out
                                    // if we are already on next start element
                                    subProcessed = true;
                                }
                                
                                (  parameters ?? ( parameters = new() ) ).Add( name, value );

                                if ( subTree.NodeType == XmlNodeType.EndElement ) {
                                    // In case the current element was empty, we are already on the matching end element
                                    break;
                                }
                            }

                            if ( !subProcessed ) {
                                // Just skip it...
                                subProcessed = subTree.ReadToNextSibling( "parameter" );
                            }
                        }
                    }
                    processed = reader.Read();
                    break;
                default:
                    // Any other node, such as whitespace or an unrecognized element, advances the
                    // reader by a single node.
                    processed = reader.Read();
                    break;
            }
        }

        
        return new k_LogMessage( utcTime, LocalTime, type, level, facility, text, parameters );
    }

    /// <summary>
    /// Writes only attributes and children, so the caller opens the enclosing element before this
    /// call and closes it afterwards.
    /// </summary>
    public static void WriteLogMessage( this k_LogMessage instance, XmlWriter writer ) {
        writer.WriteAttributeString( "time", XmlConvert.ToString( instance.UtcTime, XmlDateTimeSerializationMode.RoundtripKind ) );
        writer.WriteAttributeString( "timezone", XmlConvert.ToString( instance.TZOffsetMinutes ) );

        writer.WriteAttributeString( "type", XmlConvert.ToString( instance.Type ) );
        writer.WriteAttributeString( "level", instance.Level.ToString() );
        if ( instance.Facility != null ) {
            writer.WriteAttributeString( "facility", instance.Facility );
        }

        if ( instance.Text != null ) {
            writer.WriteElementString( "text", instance.Text );
        }

        if ( instance.Parameters != null && instance.Parameters.Count > 0 ) {
            writer.WriteStartElement( "parameters" );

            foreach ( KeyValuePair<string, string> k in instance.Parameters ) {
                writer.WriteStartElement( "parameter" );
                writer.WriteAttributeString( "name", k.Key );
                // A null value writes an empty parameter element, which ReadLogMessage reads back
                // as an empty string.
                if ( k.Value != null ) {
                    writer.WriteString( k.Value );
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }
}
