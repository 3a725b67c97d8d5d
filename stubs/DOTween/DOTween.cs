// Stand-in for DOTween's DOTween class (DG.Tweening): creates tweens and drives them from the engine's frames.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();
        static DOTweenRunner runner;

        static DOTween()
        {
            StandIn.OnReset += () => running.Clear();
        }

        public static void Init()
        {
            EnsureRunner();
        }

        /// <summary>Tweens a value that only the setter sees, from startValue to endValue.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return new Tweener(null, duration, () => e => setter(startValue + (endValue - startValue) * e));
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        internal static void Add(Tween t)
        {
            running.Add(t);
            EnsureRunner();
        }

        internal static void Remove(Tween t)
        {
            running.Remove(t);
        }

        static void EnsureRunner()
        {
            if (runner != null)
                return;
            var go = new GameObject("[DOTween]");
            Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<DOTweenRunner>();
        }

        /// <summary>Advances every running tween by this frame's time (unscaled for SetUpdate(true)).</summary>
        internal static void Update()
        {
            foreach (Tween t in running.ToArray())
            {
                if (t.active)
                    t.Step(t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                if (!t.active)
                    running.Remove(t);
            }
        }
    }

    /// <summary>The hidden object whose Update drives the tweens, made on first use and kept across scene loads.</summary>
    public class DOTweenRunner : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update();
        }
    }
}
