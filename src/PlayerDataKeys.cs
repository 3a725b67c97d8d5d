/// <summary>
/// Holds a string key constant for stored player data.
/// </summary>
public class PlayerDataKeys
{
	public const string FacebookData = "facebookData"; 
}
