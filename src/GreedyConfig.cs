using System;

/// <summary>
/// GreedyGame part of the ad setting. radius sizes the roadside ad trigger; interval is the
/// refresh period when timeBased; triggerDelay and refreshDelay are how long the HUD float unit
/// stays; enableAdmob turns on AdMob mediation; loadingBased refreshes on route loads.
/// </summary>
[Serializable]
public class GreedyConfig
{
    public float radius;
    public float interval;
    public float triggerDelay;
    public float refreshDelay;
    public bool timeBased;
    public bool enableAdmob;
    public bool loadingBased;
}
