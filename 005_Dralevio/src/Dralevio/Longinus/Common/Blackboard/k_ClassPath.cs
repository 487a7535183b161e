namespace Dralevio.Longinus.Common.Blackboard
{
	/// <summary>
	/// The blackboard path a class of this namespace stands for: its namespaces and classes below
	/// Dralevio.Longinus.Common.Blackboard, joined by '.'. CtS holds what the client sends to the
	/// server, StC what the server sends to the client, Local what stays on the client.
	/// </summary>
	public static class k_ClassPath<T>
	{
		/// <summary>Full name, e.g. "CtS.VNC.Server.Port".</summary>
		public static readonly string FN = typeof(T).FullName.Substring(typeof(k_ClassPath<>).Namespace.Length + 1).Replace('+', '.');

		/// <summary>Full prefix of the items below it: FN and '.'.</summary>
		public static readonly string FP = FN + ".";

		/// <summary>Class name, the last part of FN.</summary>
		public static readonly string CN = typeof(T).Name;
	}
}
