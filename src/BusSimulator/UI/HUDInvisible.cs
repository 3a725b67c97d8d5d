using ControlFreak2;
using UnityEngine;

namespace BusSimulator.UI
{
    /// <summary>
    /// Hidden HUD: opacity and minimapOpacity stay 0 and the signals are transparent. The controls
    /// still take touches, and the opacity key brings back HUDNormal.
    /// </summary>
    public class HUDInvisible : HUDState
    {
        public HUDInvisible()
        {
            signalOnColor = Color.clear;
            signalOffColor = Color.clear;
        }

        public override void HandleInput(HUDController controller)
        {
            if (CF2Input.GetKeyDown(changeOpacityKey))
            {
                controller.SetState(NORMAL);
            }
        }
    }
}
