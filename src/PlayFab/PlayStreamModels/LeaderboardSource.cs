/*
 * Serializable wrapper whose one field points to a StatisticLeaderboardSource.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class LeaderboardSource
	{
		public PlayFab.PlayStreamModels.StatisticLeaderboardSource Statistic;
	}
}
