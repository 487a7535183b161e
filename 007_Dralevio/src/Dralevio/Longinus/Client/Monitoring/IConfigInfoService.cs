/*
 * WCF service contract with two remote operations on configuration entries addressed by name:
 * removing one, and setting one.
 */
#region Usings

using System.ServiceModel;

#endregion

namespace Dralevio.Longinus.Client.Monitoring
{
    [ServiceContract]
    public interface IConfigInfoService
    {
        [OperationContract]
        bool RemoveConfigInfo(string as_Name);
        /// <summary>
        /// Returns void, so unlike RemoveConfigInfo the caller gets no success flag back.
        /// </summary>
        [OperationContract]
        void SetConfigInfo(string as_Name, string as_FilePath, string as_SetMethod);

    }
}
