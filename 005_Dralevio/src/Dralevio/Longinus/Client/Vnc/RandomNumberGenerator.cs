namespace Dralevio.Longinus.Client.Vnc
{
	/// <summary>
	/// The static members of System.Security.Cryptography.RandomNumberGenerator that VncTools
	/// calls and that .NET Framework 4.8 lacks, over the framework's generator.
	/// </summary>
	internal static class RandomNumberGenerator
	{
		private static readonly System.Security.Cryptography.RandomNumberGenerator Generator = System.Security.Cryptography.RandomNumberGenerator.Create();

		public static byte[] GetBytes(int ai_Count)
		{
			var lk_Bytes = new byte[ai_Count];
			lock (Generator)
				Generator.GetBytes(lk_Bytes);
			return lk_Bytes;
		}

		/// <summary>A random number from ai_From (inclusive) to ai_To (exclusive).</summary>
		public static int GetInt32(int ai_From, int ai_To)
		{
			uint lu_Range = (uint)(ai_To - ai_From);
			return ai_From + (int)(System.BitConverter.ToUInt32(GetBytes(4), 0) % lu_Range);
		}
	}
}
