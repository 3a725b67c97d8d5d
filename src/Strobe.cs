/*
 * On Awake this MonoBehaviour gets a StrobesController and finds the StrobeSystem group whose id
 * equals groupId. It hands that group this component's animation texture and applies the colour
 * preset named by defaultColor. SetColor and SupportColors then act on the cached group.
 */
using UnityEngine;
using System.Linq;

public class Strobe : MonoBehaviour {
    public StrobeSystem.GroupId groupId;
    public Texture2D animationTex;
    public StrobeSystem.Group group;
    StrobesController strobes;
    public string defaultColor = "Red Green Blue";

    private void Awake() {
        strobes = StrobesController.SetupController(this);
        // When no controller comes back, nothing below runs and group stays null, so SetColor does
        // nothing and SupportColors reports all three channels as false.
        if(strobes) {
            strobes.RebuildMaterials();
            strobes.RebuildAnimationTexture();
            group = GetGroup();
            if(animationTex != null) {
                group.animation = animationTex;
                SetDefaultColor();
            } else Debug.LogError("Strobe texture for prefab: ["+name+"] is empty!");
        }
    }

    public StrobeSystem.Group GetGroup() {
        return strobes.strobeSystem.groups.FirstOrDefault(g => g.id == groupId);
    }

    public void SetDefaultColor() {
        // Matches the preset name exactly and takes the first match, so defaultColor must equal a
        // ColorPreset name in StrobesAnimationData.
        StrobesAnimationData.ColorPreset preset = StrobesAnimationData.I.colorPresets.FirstOrDefault(cp => cp.name == defaultColor);
        if(preset != null) {
            SetColor(preset.color1, preset.color2, preset.color3);
        } else Debug.LogError("Color preset ["+defaultColor+"] for strobes not found in Resources/StrobesAnimationData");
    }

    public void SetColor(Color color1, Color color2, Color color3) {
        if(group != null) {
            group.color1 = color1;
            group.color2 = color2;
            group.color3 = color3;
            // Called once after all three colours are assigned, so one rebuild covers the whole
            // change.
            strobes.RebuildAnimationTexture();
        }
    }

    public void SupportColors(System.Action<bool,bool,bool> callback) {
        // With no group the callback still runs, with all three values false, so callers always
        // get an answer.
        if(group == null) { callback(false, false, false); return; }
        group.SupportColors(callback);
    }
}
