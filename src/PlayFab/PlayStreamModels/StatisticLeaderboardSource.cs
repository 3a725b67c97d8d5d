/*
 * Serializable statistic reference by name and unsigned id; LeaderboardSource wraps it.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class StatisticLeaderboardSource
	{
		public string StatisticName;
		public uint StatisticId;
	}
}
