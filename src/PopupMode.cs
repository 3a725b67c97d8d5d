/// <summary>
/// Kind of popup, an informative notice or an error.
/// </summary>
public enum PopupMode
{
    Notification,
    Error,
}
