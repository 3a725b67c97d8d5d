/*
 * Serializable location; unlike EventLocation, continent and country here are not nullable.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class PlayerLocation
	{
		public ContinentCode ContinentCode;
		public CountryCode CountryCode;
		public string City;
		public double? Latitude;
		public double? Longitude;
	}
}
