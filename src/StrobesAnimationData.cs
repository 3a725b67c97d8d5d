using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "StrobesAnimationData", menuName = "BusGame/StrobesAnimationData")]
public class StrobesAnimationData : ScriptableObject {
    //--- Shaders
    public Shader strobesShader;
    public Shader beaconsShader;
    public Shader beaconsTransparentShader;
    public Shader flaresShader;
    public Texture2D beaconsAnimationTexture;
    //--- Strobes base animations
    public Texture2D strobesOffAnimationTexture;

    /// <summary>
    /// Matched to groups by groupId; the texture's width must equal the group's part width, or
    /// StrobeSystem logs an error and leaves the group without one.
    /// </summary>
    public DefaultAnimation[] defaultAnimations;

    [System.Serializable]
    public class DefaultAnimation {
        public StrobeSystem.GroupId groupId;
        public Texture2D animationTexture;
    }
    /// <summary>
    /// The first preset gives every new group its colours; Strobe looks up other presets by name.
    /// </summary>
    public ColorPreset[] colorPresets;

    [System.Serializable]
    public class ColorPreset {
        public string name;
        public Color color1;
        public Color color2;
        public Color color3;
        /// <summary>
        /// All three colours default to opaque white; Color is a struct, so color2 and color3 get
        /// copies.
        /// </summary>
        public ColorPreset() {
            color1 = new Color(1,1,1,1);
            color2 = color1;
            color3 = color1;
        }
    }
    //--- Bus animation data
    static StrobesAnimationData _I;
    /// <summary>
    /// Loads on first access; if loading fails it logs an error and returns null, and because _I
    /// stays null it tries again on the next access.
    /// </summary>
    public static StrobesAnimationData I {
        get {
            if(_I == null) {
                _I = Resources.Load<StrobesAnimationData>("Accessory/StrobesAnimationData");
                if(_I == null) Debug.LogError("You must to create and fill StrobesAnimationData in Resources/Accessory/ folder");
            }
            return _I;
        }
    }

    /// <summary>
    /// StrobeSystem indexes its state table by these values, so they must stay consecutive from 0.
    /// </summary>
    public enum BusState {
        IDLE,
        LEFT_SIGNAL,
        RIGHT_SIGNAL,
        REAR_GEAR,
        HORN,
        DOORS_OPENED,
        BRAKE
    }
    public List<BusStateSetup> busStateSetup;

    [System.Serializable]
    public class BusStateSetup {
        public BusState state;
        public List<ReplacePartAnimation> replacePartAnimation; 
        [System.Serializable]
        public class ReplacePartAnimation {
            public StrobeSystem.PartId partId;
            public Texture2D texture;
        }
    }
}
