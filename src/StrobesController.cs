using System.Collections.Generic;
using BusSimulator.Vehicle;
using UnityEngine;

/// <summary>
/// One per bus, on its root. It builds the strobe materials and one animation texture for all
/// strobe parts: each part's slice is its group's animation tinted with the group's three colors,
/// swapped for the active bus states' replacement slices.
/// </summary>
public class StrobesController : MonoBehaviour
{
    public StrobeSystem strobeSystem;

    /// <summary>
    /// True when the bus carries no strobe or beacon accessory.
    /// </summary>
    public bool isEmpty
    {
        get { return GetComponentsInChildren<Strobe>(true).Length == 0 && GetComponentsInChildren<StrobeBeacon>(true).Length == 0; }
    }

    private Material _strobesMaterial;
    private Material _beaconsMaterial;
    private Texture2D _animationTexture;
    private bool _enabledState;
    private readonly HashSet<StrobesAnimationData.BusState> _states = new HashSet<StrobesAnimationData.BusState>();

    /// <summary>
    /// Finds or adds the controller on the owner's root. Returns null when StrobesAnimationData is
    /// missing, as strobes cannot be built without it.
    /// </summary>
    public static StrobesController SetupController(MonoBehaviour owner)
    {
        if (StrobesAnimationData.I == null)
        {
            return null;
        }
        GameObject root = owner.transform.root.gameObject;
        StrobesController controller = root.GetComponent<StrobesController>();
        if (controller == null)
        {
            controller = root.AddComponent<StrobesController>();
        }
        if (controller.strobeSystem == null)
        {
            controller.strobeSystem = new StrobeSystem(controller);
        }
        return controller;
    }

    /// <summary>
    /// Gives every strobe renderer the shared strobe material and every beacon renderer the
    /// shared beacon material.
    /// </summary>
    public void RebuildMaterials()
    {
        StrobesAnimationData data = StrobesAnimationData.I;
        if (_strobesMaterial == null)
        {
            _strobesMaterial = new Material(data.strobesShader);
        }
        if (_beaconsMaterial == null)
        {
            _beaconsMaterial = new Material(data.beaconsShader);
        }
        foreach (Strobe strobe in GetComponentsInChildren<Strobe>(true))
        {
            foreach (Renderer r in strobe.GetComponentsInChildren<Renderer>(true))
            {
                r.sharedMaterial = _strobesMaterial;
            }
        }
        foreach (StrobeBeacon beacon in GetComponentsInChildren<StrobeBeacon>(true))
        {
            foreach (Renderer r in beacon.GetComponentsInChildren<Renderer>(true))
            {
                r.sharedMaterial = _beaconsMaterial;
            }
        }
        ApplyTexture(_enabledState ? _animationTexture : data.strobesOffAnimationTexture);
    }

    /// <summary>
    /// Rows are animation frames and columns are part slices. A source pixel's red, green and blue
    /// weigh the group's color1, color2 and color3.
    /// </summary>
    public void RebuildAnimationTexture()
    {
        int width = 0, height = 1;
        foreach (StrobeSystem.Part part in strobeSystem.parts)
        {
            width = Mathf.Max(width, part.pos + part.width);
            if (part.parent.animation != null)
            {
                height = Mathf.Max(height, part.parent.animation.height);
            }
        }

        Color[] pixels = new Color[width * height];
        foreach (StrobeSystem.Part part in strobeSystem.parts)
        {
            Texture2D source = GetPartAnimation(part);
            if (source == null)
            {
                continue;
            }
            Color[] src = source.GetPixels();
            StrobeSystem.Group group = part.parent;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < part.width; x++)
                {
                    Color p = src[(y % source.height) * source.width + (x % source.width)];
                    Color c = group.color1 * p.r + group.color2 * p.g + group.color3 * p.b;
                    c.a = 1f;
                    pixels[y * width + part.pos + x] = c;
                }
            }
        }

        if (_animationTexture == null || _animationTexture.width != width || _animationTexture.height != height)
        {
            _animationTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        }
        _animationTexture.SetPixels(pixels);
        _animationTexture.Apply();
        if (_enabledState)
        {
            ApplyTexture(_animationTexture);
        }
    }

    public void SetEnabledState(bool on)
    {
        _enabledState = on;
        ApplyTexture(on ? _animationTexture : StrobesAnimationData.I.strobesOffAnimationTexture);
    }

    /// <summary>
    /// Hazard stands for both signals. States without a strobe animation are ignored.
    /// </summary>
    public void SetState(VehicleState state, bool on)
    {
        if (state == VehicleState.SIGNAL_LEFT || state == VehicleState.SIGNAL_HAZARD)
        {
            SetBusState(StrobesAnimationData.BusState.LEFT_SIGNAL, on);
        }
        if (state == VehicleState.SIGNAL_RIGHT || state == VehicleState.SIGNAL_HAZARD)
        {
            SetBusState(StrobesAnimationData.BusState.RIGHT_SIGNAL, on);
        }
        if (state == VehicleState.SIGNAL_REVERSE || state == VehicleState.REVERSE_ON)
        {
            SetBusState(StrobesAnimationData.BusState.REAR_GEAR, on);
        }
        RebuildAnimationTexture();
    }

    public void SetDoor(bool open)
    {
        SetBusState(StrobesAnimationData.BusState.DOORS_OPENED, open);
        RebuildAnimationTexture();
    }

    void SetBusState(StrobesAnimationData.BusState state, bool on)
    {
        if (on)
        {
            _states.Add(state);
        }
        else
        {
            _states.Remove(state);
        }
    }

    /// <summary>
    /// The last active state (in BusState order) that replaces the part wins; otherwise the
    /// group's own animation is used.
    /// </summary>
    Texture2D GetPartAnimation(StrobeSystem.Part part)
    {
        Texture2D result = part.parent.animation;
        foreach (StrobesAnimationData.BusState state in System.Enum.GetValues(typeof(StrobesAnimationData.BusState)))
        {
            if (!_states.Contains(state))
            {
                continue;
            }
            foreach (StrobeSystem.StateAnimationReplacer replacer in strobeSystem.stateAnimations[(int)state].replacers)
            {
                if (replacer.part == part && replacer.replaceTexture != null)
                {
                    result = replacer.replaceTexture;
                }
            }
        }
        return result;
    }

    void ApplyTexture(Texture2D texture)
    {
        if (_strobesMaterial != null)
        {
            _strobesMaterial.SetTexture("_MainTex", texture);
        }
        if (_beaconsMaterial != null)
        {
            _beaconsMaterial.SetTexture("_MainTex", texture);
        }
    }
}
