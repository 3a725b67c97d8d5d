/*
 * Sets the dimmed values: 0.3 control opacity, 0.5 minimap opacity and half-transparent signal
 * colors. HUDController.SetState hands this state to Enter and SyncSignal.
 */
using ControlFreak2;
using UnityEngine;

namespace BusSimulator.UI
{
    /// <summary>
    /// Dimmed HUD. The opacity key hides it with HUDInvisible.
    /// </summary>
    public class HUDLow : HUDState
    {
        public HUDLow()
        {
            opacity = 0.3f;
            minimapOpacity = 0.5f;
            signalOnColor = new Color(0f, 1f, 0f, 0.5f);
            signalOffColor = new Color(1f, 1f, 1f, 0.3f);
        }

        public override void HandleInput(HUDController controller)
        {
            if (CF2Input.GetKeyDown(changeOpacityKey))
            {
                // The key cycles normal, low, invisible, then normal again.
                controller.SetState(INVISIBLE);
            }
        }
    }
}
