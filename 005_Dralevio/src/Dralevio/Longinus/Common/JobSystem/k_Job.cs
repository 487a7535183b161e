using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.JobSystem
{
	/// <summary>A job for the kiosk: its id, the method to run and its parameters.</summary>
	[Serializable, DataContract]
	public class k_Job
	{
		[DataMember] public string Id { get; set; }
		[DataMember] public string Method { get; set; }
		[DataMember] public Dictionary<string, string> Params { get; set; }
	}

	/// <summary>The error a job ended with.</summary>
	[Serializable, DataContract]
	public class k_ResponseError
	{
		[DataMember] public int Code { get; set; }
		[DataMember] public string Message { get; set; }
	}

	/// <summary>The answer to a job (Id is the job's); Error is null when it succeeded.</summary>
	[Serializable, DataContract]
	public class k_Response
	{
		[DataMember] public string Id { get; set; }
		[DataMember] public string Result { get; set; }
		[DataMember] public k_ResponseError Error { get; set; }
	}

	/// <summary>A job in the pool: the job, when it times out, whether it was taken and its response.</summary>
	[Serializable]
	public class k_JobInfo
	{
		public k_Job Job { get; set; }
		public DateTime TimeoutDateUtc { get; set; }
		public bool Received { get; set; }
		public k_Response Response { get; set; }
	}
}
