// Stand-in for ControlFreak2's touch-control sprite animators (ControlFreak2.Internal): hold the sprite configs the HUD restyles; nothing is drawn.
using System;
using UnityEngine;

namespace ControlFreak2.Internal
{
    public abstract class TouchControlAnimatorBase : MonoBehaviour
    {
    }

    public abstract class TouchControlSpriteAnimatorBase : TouchControlAnimatorBase
    {
        /// <summary>How a control looks in one of its states.</summary>
        [Serializable]
        public class SpriteConfig
        {
            public bool enabled = true;
            public Color color = Color.white;
            public float scale = 1;
        }

        public SpriteConfig spriteNeutral = new SpriteConfig();

        /// <summary>Tints the control's neutral sprite.</summary>
        public void SetColor(Color color)
        {
            spriteNeutral.color = color;
        }
    }

    public class TouchSteeringWheelSpriteAnimator : TouchControlSpriteAnimatorBase
    {
        public SpriteConfig spritePressed = new SpriteConfig();
    }

    public class TouchJoystickSpriteAnimator : TouchControlSpriteAnimatorBase
    {
        public SpriteConfig spriteLeft = new SpriteConfig();
        public SpriteConfig spriteRight = new SpriteConfig();
    }

    public class TouchButtonSpriteAnimator : TouchControlSpriteAnimatorBase
    {
        public SpriteConfig spritePressed = new SpriteConfig();
    }
}
