/*
 * PlayStreamEventBase payload for an exceeded limit: limit id and name, unit, the limit and the
 * observed value, free-form details.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleExceededLimitEventData : PlayStreamEventBase
	{
		public string LimitId;
		public string LimitDisplayName;
		public MetricUnit? Unit;
		public double LimitValue;
		public double Value;
		public System.Collections.Generic.Dictionary<string, object> Details;
	}
}
