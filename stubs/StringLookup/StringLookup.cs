/// <summary>
/// Stand-in for the lookup of the texts the code keeps hidden behind numbers. It decodes nothing:
/// each call returns the number itself as text.
/// </summary>
internal static class StringLookup
{
	public static string Get(int ai_Id) => ai_Id.ToString(System.Globalization.CultureInfo.InvariantCulture);

	public static string qp(int ai_Id) => Get(ai_Id);
}
