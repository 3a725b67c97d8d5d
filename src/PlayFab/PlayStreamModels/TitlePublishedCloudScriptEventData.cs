/*
 * PlayStreamEventBase payload giving the published cloud script revision and the acting user and
 * developer ids.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitlePublishedCloudScriptEventData : PlayStreamEventBase
	{
		public int Revision;
		public string UserId;
		public string DeveloperId;
	}
}
