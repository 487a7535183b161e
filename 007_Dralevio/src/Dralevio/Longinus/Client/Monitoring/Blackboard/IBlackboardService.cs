/*
 * WCF contract for a remote key-value store of r_Expirable items. It offers single-key lookup,
 * add, set and remove, plus FindAllItems and RemoveAllItems, which select keys by a search
 * pattern. TryGetItem's out parameter comes back to the caller as part of the WCF reply.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Dralevio.Common;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Monitoring.Blackboard
{
    [ServiceContract]
    public interface IBlackboardService
    {
        [OperationContract]
        bool ContainsKey( string as_Key );
        [OperationContract]
        bool TryGetItem( string as_Key, out r_Expirable ar_Item );
        [OperationContract]
        IEnumerable<KeyValuePair<string, r_Expirable>> FindAllItems( string as_KeySearchPattern );
        [OperationContract]
        void SetItem( string as_Key, r_Expirable ar_Item );
        [OperationContract]
        void AddItem( string as_Key, r_Expirable ar_Item );
        [OperationContract]
        bool RemoveItem( string as_Key );
        [OperationContract]
        int RemoveAllItems( string as_KeySearchPattern );
    }
}
