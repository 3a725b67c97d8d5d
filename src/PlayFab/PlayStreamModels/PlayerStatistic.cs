/*
 * Serializable statistic entry pairing a name and id with version and integer value.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class PlayerStatistic
	{
		public string Id;
		public int StatisticVersion;
		public int StatisticValue;
		public string Name;
	}
}
