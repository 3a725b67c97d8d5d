using ControlFreak2;
using UnityEngine;

namespace BusSimulator.UI
{
    /// <summary>
    /// Fully visible HUD. The opacity key dims it to HUDLow.
    /// </summary>
    public class HUDNormal : HUDState
    {
        public HUDNormal()
        {
            opacity = 1f;
            minimapOpacity = 1f;
            signalOnColor = Color.green;
            signalOffColor = Color.white;
        }

        public override void HandleInput(HUDController controller)
        {
            if (CF2Input.GetKeyDown(changeOpacityKey))
            {
                controller.SetState(LOW);
            }
        }
    }
}
