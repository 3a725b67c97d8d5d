/*
 * PlayStreamEventBase payload for a new statistic version, with optional scheduled reset interval
 * and time.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleStatisticVersionChangedEventData : PlayStreamEventBase
	{
		public string StatisticName;
		public uint StatisticVersion;
		public StatisticResetIntervalOption? ScheduledResetInterval;
		public System.DateTime? ScheduledResetTime;
	}
}
