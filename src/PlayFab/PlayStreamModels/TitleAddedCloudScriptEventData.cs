/*
 * PlayStreamEventBase payload for added cloud script: version, revision, publish flag, script
 * names and acting ids.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleAddedCloudScriptEventData : PlayStreamEventBase
	{
		public int Version;
		public int Revision;
		public bool Published;
		public System.Collections.Generic.List<string> ScriptNames;
		public string UserId;
		public string DeveloperId;
	}
}
