// Stand-in for Unity's Animator, ParticleSystem, Gradient and AnimationCurve: parameters and modules held, curves evaluated for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>
        /// Any name is accepted and kept with its value, and no state machine reads these; Unity
        /// warns when a name is not a parameter of the controller.
        /// </summary>
        [NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
    }

    public class ParticleSystem : Component
    {
        MinMaxCurve rate = 10f;
        bool triggerOn;
        readonly List<Component> triggerColliders = new List<Component>();

        public EmissionModule emission => new EmissionModule(this);
        public TriggerModule trigger => new TriggerModule(this);

        /// <summary>A view on the system's emission values, as Unity's module structs are.</summary>
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rateOverTime { get => ps.rate; set => ps.rate = value; }
        }

        public struct TriggerModule
        {
            readonly ParticleSystem ps;
            internal TriggerModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.triggerOn; set => ps.triggerOn = value; }
            public void SetCollider(int index, Component collider)
            {
                while (ps.triggerColliders.Count <= index) ps.triggerColliders.Add(null);
                ps.triggerColliders[index] = collider;
            }
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha; public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        /// <summary>Blends linearly between the keys around time (clamped to the first and last key).</summary>
        public Color Evaluate(float time)
        {
            var c = colorKeys.OrderBy(k => k.time).ToArray();
            var a = alphaKeys.OrderBy(k => k.time).ToArray();
            Color rgb = Blend(c.Length, i => c[i].time, i => c[i].color, time, Color.white, Color.Lerp);
            float alpha = Blend(a.Length, i => a[i].time, i => a[i].alpha, time, 1f, Mathf.Lerp);
            return new Color(rgb.r, rgb.g, rgb.b, alpha);
        }

        internal static T Blend<T>(int n, Func<int, float> at, Func<int, T> val, float t, T none, Func<T, T, float, T> lerp)
        {
            if (n == 0) return none;
            if (t <= at(0)) return val(0);
            for (int i = 1; i < n; i++)
                if (t <= at(i))
                {
                    float span = at(i) - at(i - 1);
                    return lerp(val(i - 1), val(i), span > 0f ? (t - at(i - 1)) / span : 1f);
                }
            return val(n - 1);
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public AnimationCurve() : this(new Keyframe[0]) { }

        /// <summary>Linear between the keys (tangents left out), clamped outside them.</summary>
        public float Evaluate(float time)
        {
            var k = keys.OrderBy(x => x.time).ToArray();
            return Gradient.Blend(k.Length, i => k[i].time, i => k[i].value, time, 0f, Mathf.Lerp);
        }
    }
}
