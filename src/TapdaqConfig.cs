using System;

/// <summary>
/// Tapdaq part of the ad setting: how many plays pass before interstitials start.
/// </summary>
[Serializable]
public class TapdaqConfig
{
    public int delay;
}
