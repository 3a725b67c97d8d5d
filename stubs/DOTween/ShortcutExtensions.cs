// Stand-in for DOTween's shortcut extensions (DG.Tweening): DOMove, DORotate, DOAnchorPosX, DOSizeDelta, DOPitch, DOFade.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 from = target.position;
                return e => target.position = from + (endValue - from) * e;
            });
        }

        /// <summary>Turns the world rotation to the given euler angles the shortest way.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new Tweener(target, duration, () =>
            {
                Quaternion from = target.rotation;
                Quaternion to = Quaternion.Euler(endValue);
                return e => target.rotation = Quaternion.Slerp(from, to, e);
            });
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float from = target.anchoredPosition.x;
                return e =>
                {
                    Vector2 p = target.anchoredPosition;
                    p.x = from + (endValue - from) * e;
                    target.anchoredPosition = p;
                };
            });
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector2 from = target.sizeDelta;
                return e => target.sizeDelta = from + (endValue - from) * e;
            });
        }

        public static Tweener DOPitch(this AudioSource target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float from = target.pitch;
                return e => target.pitch = from + (endValue - from) * e;
            });
        }

        /// <summary>Tweens the source's volume.</summary>
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float from = target.volume;
                return e => target.volume = from + (endValue - from) * e;
            });
        }
    }
}
