/*
 * PlayStreamEventBase payload for a changed limit; previous and new price and value are nullable,
 * so any may be missing, beside the transaction id.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleLimitChangedEventData : PlayStreamEventBase
	{
		public string LimitId;
		public string LimitDisplayName;
		public MetricUnit? Unit;
		public string TransactionId;
		public double? PreviousPriceUSD;
		public double? PreviousValue;
		public double? PriceUSD;
		public double? Value;
	}
}
