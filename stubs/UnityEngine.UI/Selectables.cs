// Stand-in for Unity's UnityEngine.UI controls (Button, Toggle, ToggleGroup, Slider, Dropdown, InputField, ScrollRect): values held, setters fire their events as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255), disabledColor = new Color32(200, 200, 200, 128),
            colorMultiplier = 1f, fadeDuration = 0.1f,
        };
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        /// <summary>onClick.Invoke() is a tap.</summary>
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        ToggleGroup toggleGroup;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public ToggleGroup group
        {
            get => toggleGroup;
            set
            {
                toggleGroup?.UnregisterToggle(this);
                toggleGroup = value;
                if (value == null) return;
                value.RegisterToggle(this);
                if (on) value.NotifyToggleOn(this);
            }
        }

        /// <summary>A change fires onValueChanged; in a group, turning on turns the others off, and the last one on stays on unless the group allows switching off.</summary>
        public bool isOn { get => on; set => Set(value, true); }

        void Set(bool value, bool notify)
        {
            // These group rules apply whether or not the toggle and its group are active and
            // enabled, while Unity's Toggle checks both before it consults the group.
            if (toggleGroup != null && !value && on && !toggleGroup.allowSwitchOff && !toggleGroup.AnyOtherOn(this)) return;
            if (on == value) return;
            on = value;
            if (on) toggleGroup?.NotifyToggleOn(this);
            if (notify) onValueChanged.Invoke(on);
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
        internal void RegisterToggle(Toggle t) { if (!toggles.Contains(t)) toggles.Add(t); }
        public void UnregisterToggle(Toggle t) => toggles.Remove(t);
        internal bool AnyOtherOn(Toggle t) => toggles.Any(x => x != t && x.isOn);
        /// <summary>
        /// Takes any toggle, even one never registered here, while Unity throws an
        /// ArgumentException for a toggle that is not part of the group.
        /// </summary>
        public void NotifyToggleOn(Toggle t)
        {
            foreach (var other in toggles.ToArray())
                if (other != t && other.isOn) other.isOn = false;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float min, max = 1f, current;
        /// <summary>
        /// Nothing sets this, since the stub has no wholeNumbers property, so values are never
        /// rounded; in Unity, wholeNumbers rounds each value to an integer.
        /// </summary>
        bool whole;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get => min; set { min = value; Set(current, true); } }
        public float maxValue { get => max; set { max = value; Set(current, true); } }

        /// <summary>Clamped to min..max (rounded with wholeNumbers); a change fires onValueChanged.</summary>
        public float value { get => current; set => Set(value, true); }

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole) v = Mathf.Round(v);
            if (current == v) return;
            current = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        int current;
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public Text captionText { get; set; }

        /// <summary>Clamped to the options; a change shows the option and fires onValueChanged.</summary>
        public int value
        {
            get => current;
            set
            {
                int v = Mathf.Clamp(value, 0, Math.Max(options.Count - 1, 0));
                if (v == current) return;
                current = v;
                RefreshShownValue();
                onValueChanged.Invoke(current);
            }
        }

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) => AddOptions(options.Select(o => new OptionData(o)).ToList());
        public void ClearOptions() { options.Clear(); current = 0; RefreshShownValue(); }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = current < options.Count ? options[current].text ?? "" : "";
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        string current = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int characterLimit { get; set; }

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
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        /// <summary>
        /// Only holds the number: setting it moves no content and reading it ignores the content's
        /// bounds, whereas in Unity both go through the content's position.
        /// </summary>
        public float verticalNormalizedPosition { get; set; }
    }
}
