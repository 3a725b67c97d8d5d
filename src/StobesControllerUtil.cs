/*
 * Wraps StrobesController calls so that a bus's controller can be passed even when it is null,
 * which StrobesController.SetupController returns when StrobesAnimationData is missing; with a
 * null controller, each call does nothing.
 */
using BusSimulator.Vehicle;

/// <summary>
/// Null-safe calls for buses that have no strobes controller.
/// </summary>
public static class StobesControllerUtil
{
    public static void SetEnabledStateIfNotNull(StrobesController controller, bool on)
    {
        if (controller != null)
        {
            controller.SetEnabledState(on);
        }
    }

    public static void SetStateIfNotNULL(StrobesController controller, VehicleState state, bool on)
    {
        if (controller != null)
        {
            controller.SetState(state, on);
        }
    }

    public static void SetDoorIfNotNULL(StrobesController controller, bool open)
    {
        if (controller != null)
        {
            controller.SetDoor(open);
        }
    }
}
