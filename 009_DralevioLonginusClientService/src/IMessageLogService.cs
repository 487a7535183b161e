using System.Collections.Generic;
using System.ServiceModel;

using Dralevio.Common.LogMessages;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Service
{
  /// <summary>Client node service for logging messages into the message log system. Uses the client service log settings to determine which messages are sent and saved.</summary>
  [ServiceContract]
  public interface IMessageLogService
  {
    [OperationContract]
    void Error(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters);

    [OperationContract]
    void Notification(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters);

    [OperationContract]
    void Warning(short aw_Type, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters);

    [OperationContract]
    void Write(short aw_Type, e_LogLevel ae_Level, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters);

    [OperationContract]
    void WriteWithDateTime(short aw_Type, System.DateTime ar_CreatedUtc, e_LogLevel ae_Level, string as_Facility, string as_Text, IDictionary<string, string> ak_Parameters);
  }
}
