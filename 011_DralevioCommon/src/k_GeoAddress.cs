namespace Dralevio.Common
{
	/// <summary>A position (degrees) and, where known, its postal address.</summary>
	public class k_GeoAddress
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public string Country { get; set; }
		public string PostalCode { get; set; }
		public string City { get; set; }
		public string Street { get; set; }
	}
}
