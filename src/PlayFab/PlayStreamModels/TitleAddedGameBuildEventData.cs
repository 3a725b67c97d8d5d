/*
 * PlayStreamEventBase payload for an added game build: build id, regions, free slot and per-host
 * limits, acting ids; same fields as the modified-build event.
 */
namespace PlayFab.PlayStreamModels
{
	public class TitleAddedGameBuildEventData : PlayStreamEventBase
	{
		public string BuildId;
		public System.Collections.Generic.List<Region> Regions;
		public int MinFreeGameSlots;
		public int MaxGamesPerHost;
		public string UserId;
		public string DeveloperId;
	}
}
