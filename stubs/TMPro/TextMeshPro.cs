// Stand-in for TextMesh Pro (TMPro): text components, the input field and the sprite asset; values held, no text mesh built.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    /// <summary>Text in the 3D world.</summary>
    public class TextMeshPro : TMP_Text { }

    /// <summary>Text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        string current = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        /// <summary>Fired when the player finishes editing; a test stands for that by invoking it.</summary>
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public int characterLimit { get; set; }
        public bool isFocused { get; private set; }

        /// <summary>Cut to characterLimit; a change fires onValueChanged.</summary>
        public string text
        {
            get => current;
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>Takes the focus (no keyboard opens).</summary>
        public void ActivateInputField() => isFocused = true;
    }

    [Serializable]
    public class TMP_Sprite
    {
        public string name;
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
        public List<TMP_Sprite> spriteInfoList = new List<TMP_Sprite>();
    }

    public static class TMP_Settings
    {
        static TMP_SpriteAsset sprites;
        static TMP_Settings() { StandIn.OnReset += () => sprites = null; }

        /// <summary>The default sprite asset: empty unless a test fills its spriteInfoList.</summary>
        public static TMP_SpriteAsset GetSpriteAsset() => sprites ?? (sprites = ScriptableObject.CreateInstance<TMP_SpriteAsset>());
    }
}
