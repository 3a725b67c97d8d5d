/*
 * Plain per-wheel record of a last downforce and a last bump time, both starting at zero.
 */
using UnityEngine;

namespace BusSimulator.CustomEVP
{
    public class WheelAudioData
    {
        public float lastDownforce = 0f;
        public float lastWheelBumpTime = 0f;
    }
}
