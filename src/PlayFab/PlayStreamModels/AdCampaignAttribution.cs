/*
 * Serializable ad campaign attribution: platform, campaign id and attribution time.
 */
namespace PlayFab.PlayStreamModels
{
	[System.Serializable()]
	public class AdCampaignAttribution
	{
		public string Platform;
		public string CampaignId;
		public System.DateTime AttributedAt;
	}
}
