/*
 * PlayStreamEventBase payload for a news item update: id, title, creation date and nullable
 * status.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleNewsUpdatedEventData : PlayStreamEventBase
	{
		public string NewsId;
		public string NewsTitle;
		public System.DateTime DateCreated;
		public NewsStatus? Status;
	}
}
