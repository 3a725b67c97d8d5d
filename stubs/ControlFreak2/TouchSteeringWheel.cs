// Stand-in for ControlFreak2's TouchSteeringWheel: holds the wheel's settings and its turn value; no touch handling.
using UnityEngine;

namespace ControlFreak2
{
    public class TouchSteeringWheel : MonoBehaviour
    {
        public float maxTurnAngle;
        public bool limitTurnSpeed;
        public float maxReturnTime;

        /// <summary>The wheel's turn, -1 (left) to 1 (right), as a finger would set it.</summary>
        public float value;

        public float GetValue()
        {
            return value;
        }
    }
}
