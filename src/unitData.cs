using System;

/// <summary>
/// Maps a GreedyGame ad slot key (id) to the SDK's unit id.
/// </summary>
[Serializable]
public class unitData
{
    public string id;
    public string unitID;
}
