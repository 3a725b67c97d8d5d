/// <summary>
/// Which loading overlay LoadingListener shows: with a message, plain, plain over a see-through
/// background, or the ad overlay with its close button.
/// </summary>
public enum LoadingMode
{
    Text,
    Plain,
    PlainTransparent,
    Ad,
}
