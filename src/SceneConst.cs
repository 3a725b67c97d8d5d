/// <summary>
/// Holds a scene name as a string constant.
/// </summary>
public class SceneConst
{
	public const string MainScene = "main"; 
}
