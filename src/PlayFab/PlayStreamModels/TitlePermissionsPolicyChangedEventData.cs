/*
 * PlayStreamEventBase payload with a policy name, the new policy as a string, and acting ids.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitlePermissionsPolicyChangedEventData : PlayStreamEventBase
	{
		public string PolicyName;
		public string NewPolicy;
		public string UserId;
		public string DeveloperId;
	}
}
