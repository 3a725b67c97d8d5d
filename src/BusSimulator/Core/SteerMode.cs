namespace BusSimulator.Core
{
    /// <summary>
    /// Steering control kinds. The value is also the child index of the settings toggle group.
    /// GameTuning is the heavy style that hides the horn button.
    /// </summary>
    public enum SteerMode
    {
        Analog,
        GameTuning,
    }
}
