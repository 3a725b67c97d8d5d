/*
 * Drives one windshield wiper. Update turns its transform along an animation curve between the
 * starting local rotation and a fixed end rotation. UpdateShader passes the range swept since its
 * last call to the rain-drop material. Update should run before UpdateShader, since UpdateShader
 * compares the current curve value with the one it stored last time.
 */
namespace BusSimulator.Core
{
    public class Wiper
    {
        public CustomEVP.BUSSIDVehicleVisualEffects vehicleEffect;
        public UnityEngine.Transform transform;
        public UnityEngine.AnimationCurve turnCurve;
        public UnityEngine.Quaternion initialRot;
        public UnityEngine.Quaternion maxRot;
        string uniformName;

        float animPosition;
        float prevAnimPosition;

        public Wiper(
            CustomEVP.BUSSIDVehicleVisualEffects effect,
            UnityEngine.Transform _tform,
            UnityEngine.AnimationCurve _turnCurve,
            UnityEngine.Vector3 _localRotEnd,
            string _uniformName
            )
        {
            vehicleEffect = effect;
            transform = _tform;
            turnCurve = _turnCurve;
            initialRot = transform.localRotation;
            maxRot = UnityEngine.Quaternion.Euler(_localRotEnd);
            uniformName = _uniformName;
        }

        public void Update(float animDelta)
        {
            animPosition = turnCurve.Evaluate(animDelta);
            transform.localRotation = UnityEngine.Quaternion.Lerp(initialRot, maxRot, animPosition);

            // This clamp comes after the rotation is applied, so it only affects the value sent to
            // the shader, keeping it within 0.01 to 0.99.
            animPosition = UnityEngine.Mathf.Clamp(animPosition, 0.01f, 0.99f);
        }

        public void UpdateShader()
        {
            float from = prevAnimPosition;
            float to = animPosition;
            // Sorting means a return stroke, such as 0.8 back to 0.3, still gives From 0.3 and To
            // 0.8.
            SwapMinMax(ref from, ref to);
            vehicleEffect.rainDropMaterial.SetFloat(uniformName + "To", to);
            vehicleEffect.rainDropMaterial.SetFloat(uniformName + "From", from);
            prevAnimPosition = animPosition;
        }

        void SwapMinMax(ref float a, ref float b)
        {
            if (b < a)
            {
                var t = a;
                a = b;
                b = t;
            }
        }
    }
}
