/*
 * PlayStreamEventBase payload for a requested limit change, holding the previous and requested
 * level names, prices and values, every number nullable, plus transaction, user and developer ids.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleRequestedLimitChangeEventData : PlayStreamEventBase
	{
		public string LimitId;
		public string LimitDisplayName;
		public MetricUnit? Unit;
		public string TransactionId;
		public string PreviousLevelName;
		public double? PreviousPriceUSD;
		public double? PreviousValue;
		public string LevelName;
		public double? PriceUSD;
		public double? Value;
		public string UserId;
		public string DeveloperId;
	}
}
