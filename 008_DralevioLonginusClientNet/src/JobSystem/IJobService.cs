/*
 * WCF service contract through which the client fetches jobs by prefix, acknowledges received job
 * ids and posts responses.
 */
using System.Collections.Generic;
using Dralevio.Longinus.Common.JobSystem;

using Svc = System.ServiceModel;

namespace Dralevio.Longinus.Client.Net.JobSystem
{

	[Svc::ServiceContract]
	public interface IJobService
	{
		[Svc::OperationContract]
		IEnumerable<k_Job> GetJobs( string as_Prefix );

		[Svc::OperationContract]
		void MarkAsReceived( IEnumerable<string> ak_Ids );

		[Svc::OperationContract]
		void SetResponse( k_Response ak_Response );
	}

}
