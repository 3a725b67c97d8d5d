/// <summary>
/// Holds a friend's id, online state and room: IsInRoom needs the friend to be online with a
/// non-empty room, and ToString prints playing, on master or offline from those.
/// </summary>
public class FriendInfo
{
    [System.Obsolete("Use UserId.")]
    public string Name { get { return UserId; }}

    public string UserId { get; protected internal set; }
    public bool IsOnline { get; protected internal set; }
    public string Room { get; protected internal set; }
    public bool IsInRoom { get { return IsOnline && !string.IsNullOrEmpty(this.Room); } }


    public override string ToString()
    {
        return string.Format("{0}\t is: {1}", this.UserId, this.IsOnline?this.IsInRoom?"playing":"on master":"offline");
    }
}
