// Stand-in for DOTween's Tween, Tweener, Sequence, Ease and settings (DG.Tweening): values move over the engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint
    }

    public enum RotateMode
    {
        Fast
    }

    /// <summary>A running animation: advanced by the runner each frame until it arrives or is killed.</summary>
    public abstract class Tween
    {
        internal bool active = true;
        internal bool isIndependentUpdate;
        internal TweenCallback onComplete;

        public bool IsActive()
        {
            return active;
        }

        /// <summary>Stops the tween; with complete it first jumps to the end and fires OnComplete.</summary>
        public void Kill(bool complete = false)
        {
            if (!active)
                return;
            if (complete)
                Step(float.MaxValue);
            active = false;
            DOTween.Remove(this);
        }

        /// <summary>Yield it in a coroutine to wait until the tween has arrived or was killed.</summary>
        public WaitWhile WaitForCompletion()
        {
            return new WaitWhile(() => active);
        }

        /// <summary>Advances by dt seconds; returns the time left over once the tween has arrived.</summary>
        internal abstract float Step(float dt);

        internal float Finish(float leftover)
        {
            active = false;
            onComplete?.Invoke();
            return leftover;
        }
    }

    /// <summary>Moves one value from where it is when the tween starts to its end value, along the ease.</summary>
    public class Tweener : Tween
    {
        readonly UnityEngine.Object target;
        readonly float duration;
        readonly Func<Action<float>> startup;
        Action<float> apply;
        float elapsed;
        internal Ease ease = Ease.OutQuad;

        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
            DOTween.Add(this);
        }

        internal override float Step(float dt)
        {
            if (!ReferenceEquals(target, null) && target == null)
            {
                active = false;
                return 0f;
            }
            if (apply == null)
                apply = startup();
            float remaining = duration - elapsed;
            // Frame steps summed in float fall a hair short: a tween of n frames' length arrives on its nth frame.
            elapsed = dt >= remaining - 1e-5f ? duration : elapsed + dt;
            apply(Evaluate(ease, duration > 0f ? elapsed / duration : 1f));
            return elapsed < duration ? 0f : Finish(Math.Max(dt - remaining, 0f));
        }

        static float Evaluate(Ease ease, float t)
        {
            if (t >= 1f)
                return 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
            }
            int power = ease == Ease.Unset ? 2 : 2 + ((int)ease - (int)Ease.InQuad) / 3;
            int kind = ease == Ease.Unset ? 1 : ((int)ease - (int)Ease.InQuad) % 3;
            if (kind == 0)
                return (float)Math.Pow(t, power);
            if (kind == 1)
                return 1f - (float)Math.Pow(1f - t, power);
            return t < 0.5f ? (float)Math.Pow(2f * t, power) / 2f : 1f - (float)Math.Pow(2f - 2f * t, power) / 2f;
        }
    }

    /// <summary>Tweens played one after another.</summary>
    public class Sequence : Tween
    {
        readonly List<Tween> tweens = new List<Tween>();
        int index;

        internal Sequence()
        {
            DOTween.Add(this);
        }

        /// <summary>Adds a tween to play after the ones already appended; the sequence drives it from then on.</summary>
        public Sequence Append(Tween t)
        {
            DOTween.Remove(t);
            tweens.Add(t);
            return this;
        }

        internal override float Step(float dt)
        {
            while (index < tweens.Count)
            {
                Tween t = tweens[index];
                if (t.active)
                    dt = t.Step(dt);
                if (t.active)
                    return 0f;
                index++;
            }
            return Finish(dt);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tweener
        {
            t.ease = ease;
            return t;
        }

        /// <summary>With true the tween runs on unscaled time (it goes on while Time.timeScale is 0).</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
