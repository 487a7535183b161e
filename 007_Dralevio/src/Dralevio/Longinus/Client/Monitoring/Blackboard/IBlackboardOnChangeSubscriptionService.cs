/*
 * WCF duplex contract: a client subscribes to or unsubscribes from one key at a time with one-way
 * calls, and change notices come back on its IBlackboardChangedCallback channel.
 */
using Dralevio.Common;
using Dralevio.Longinus.Common;
using System.ServiceModel;

namespace Dralevio.Longinus.Client.Monitoring.Blackboard
{
    [ServiceContract(CallbackContract = typeof(IBlackboardChangedCallback))]
    public interface IBlackboardOnChangeSubscriptionService
    {
        [OperationContract(IsOneWay = true)]
        void SubscribeOnChange(string key);

        [OperationContract(IsOneWay = true)]
        void UnsubscribeOnChange(string key);
    }
}
