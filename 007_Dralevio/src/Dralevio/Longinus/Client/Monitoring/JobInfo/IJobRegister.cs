/*
 * WCF contract that registers a named job for an application, with a TimeSpan expiration age.
 */
using System;
using System.ServiceModel;

namespace Dralevio.Longinus.Client.Monitoring.JobInfo
{
    [ServiceContract]
    public interface IJobRegister
    {
        [OperationContract]
        void AddJob(string as_AppName, string as_JobName, TimeSpan ar_ExpirationAge);
    }
}
