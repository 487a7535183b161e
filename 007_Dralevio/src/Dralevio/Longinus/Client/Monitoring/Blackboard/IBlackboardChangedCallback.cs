/*
 * One-way WCF callback through which a client is told that a blackboard key changed.
 */
using Dralevio.Common;
using Dralevio.Longinus.Common;
using System.ServiceModel;

namespace Dralevio.Longinus.Client.Monitoring.Blackboard
{
    public interface IBlackboardChangedCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnBlackboardChanged(string Key);
    }
}
