/*
 * Serializable location; continent, country and coordinates are nullable and may be absent.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class EventLocation
	{
		public ContinentCode? ContinentCode;
		public CountryCode? CountryCode;
		public string City;
		public double? Latitude;
		public double? Longitude;
	}
}
