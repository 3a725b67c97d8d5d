/*
 * Same pattern as the colour pin, but reports through UIEvent.TextPin. OnEnable hides the pin and
 * listens for tab events. Each tab event hides it, reports TextPin(false) and toggles the
 * selection and menu-pin listeners with the tab state. A listed accessory being selected in this
 * container, or a root menu-pin tap on this container holding one, shows the pin. The pin then
 * fades with viewing angle until it is tapped, which hides it and reports TextPin(true).
 */
using UnityEngine;
using System.Linq;

public class InteractableTextPin : MonoBehaviour, IInteractable
{
    public enum Side
    {
        Front,
        Rear,
        Left,
        Right,
    }

    public Side side;
    /// <summary>
    /// A selected or spawned accessory id must be in this array to show the pin.
    /// </summary>
    public string[] accID;
    public AccessoryContainer container;
    
    /// <summary>
    /// Gates OnInteracted. While the sprite is on, Update overwrites it from the angle bands.
    /// </summary>
    bool interactable;

    SpriteRenderer spriteRenderer;
    BoxCollider boxCollider;

    Color color;
    Vector3 originalDirection;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        boxCollider = GetComponent<BoxCollider>();
        color = spriteRenderer.color;
    }

    void OnEnable()
    {
        EventManager.AddListener<UIEvent.OnAccessoryTabOpened>(SetPinActive);

        SetPinActive(false);
    }

    void OnDisable()
    {
        EventManager.RemoveListener<UIEvent.OnAccessoryTabOpened>(SetPinActive);
    }

    void OnDestroy()
    {
        // OnDisable leaves the selection and menu-pin listeners in place, so all three are removed
        // here.
        EventManager.RemoveListener<UIEvent.OnAccessoryTabOpened>(SetPinActive);

        EventManager.RemoveListener<UIEvent.OnAccessorySelected>(SetPinActive);
        EventManager.RemoveListener<UIEvent.MenuPin>(CheckPinActivation);
    }

    void EnableTabListeners(bool value)
    {
        if (value)
        {
            EventManager.AddListener<UIEvent.OnAccessorySelected>(SetPinActive);
            EventManager.AddListener<UIEvent.MenuPin>(CheckPinActivation);
        }
        else
        {
            EventManager.RemoveListener<UIEvent.OnAccessorySelected>(SetPinActive);
            EventManager.RemoveListener<UIEvent.MenuPin>(CheckPinActivation);
        }
    }

    void Start()
    {
        switch (side)
        {
            case Side.Front:
                originalDirection = Vector3.forward;
                break;
            case Side.Rear:
                originalDirection = Vector3.back;
                break;
            case Side.Left:
                originalDirection = Vector3.left;
                break;
            case Side.Right:
                originalDirection = Vector3.right;
                break;
        }
    }

    void Update()
    {
        if (spriteRenderer.enabled)
        {
            UpdateTransparency();
        }
    }

    void UpdateTransparency()
    {
        // For example, 40 degrees gives alpha 0.75 and the pin can be tapped. At 67.5 degrees or
        // more the alpha is 0 and taps are ignored.
        float angle = Vector3.Angle(originalDirection, -transform.forward);

        Color c = color;
        if (angle >= 0 && angle < 22.5f)
        {
            c.a = 1f;

            interactable = true;
        }
        else if (angle >= 22.5f && angle < 45)
        {
            c.a = 0.75f;
            interactable = true;
        }
        else if (angle >= 45f && angle < 67.5f)
        {
            c.a = 0.5f;
            interactable = true;
        }
        else if (angle >= 67.5f)
        {
            c.a = 0;
            interactable = false;
        }

        spriteRenderer.color = c;
    }

    void CheckPinActivation(UIEvent.MenuPin e)
    {
        // The local is the tapped menu pin's container; the field is compared separately. Non-root
        // taps change nothing.
        AccessoryContainer container = e.pin.container;
        if (container.tier == AccessoryContainer.Tier.Root)
        {
            // Requires a spawned listed accessory and that the tapped container is this pin's own;
            // any other root tap hides the pin and reports false.
            if (container.SpawnedAccessory != null && accID.Contains(container.SpawnedAccessory.id) && e.pin.container == this.container)
            {
                SetPinActive(true);
            }
            else
            {
                SetPinActive(false);

                EventManager.TriggerEvent(new UIEvent.TextPin(false, this));
            }
        }
    }

    public void SetPinActive(bool value)
    {
        spriteRenderer.enabled = value;
        boxCollider.enabled = value;
        interactable = value;
    }

    void SetPinActive(UIEvent.OnAccessoryTabOpened e)
    {
        // Each tab event resets the pin to hidden.
        SetPinActive(false);

        EventManager.TriggerEvent(new UIEvent.TextPin(false, this));

        // The selection and menu-pin listeners stay registered only while the tab is open.
        EnableTabListeners(e.isOpen);
    }

    void SetPinActive(UIEvent.OnAccessorySelected e)
    {
        if (accID.Contains(e.accessoryID))
        {
            if (e.container == this.container)
            {
                // Visibility tracks selection; a deselect also reports TextPin(false).
                SetPinActive(e.isSelected);

                if (e.isSelected == false)
                {
                    EventManager.TriggerEvent(new UIEvent.TextPin(false, this));
                }
            }
        }
    }

    public void OnInteracted()
    {
        if (interactable)
        {
            // The pin is already hidden when TextPin(true) is handled.
            SetPinActive(false);

            EventManager.TriggerEvent(new UIEvent.TextPin(true, this));
        }
    }
}
