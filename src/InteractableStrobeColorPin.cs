/*
 * Same pattern as the colour pin, but reports through UIEvent.StrobeColorPin. A tab event hides
 * the pin, reports false and registers the selection and menu-pin listeners only while the tab is
 * open. The pin appears when one of its accId accessories is selected in its container, or when a
 * root menu pin for that container holding a listed accessory is tapped. While its sprite is on,
 * the pin fades with viewing angle. A tap hides it and reports StrobeColorPin(true).
 */
using UnityEngine;
using System.Linq;

public class InteractableStrobeColorPin : MonoBehaviour, IInteractable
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
    /// Accessory ids that make this pin appear; ids outside this array leave it hidden.
    /// </summary>
    public string[] accID;
    public AccessoryContainer container;
    
    /// <summary>
    /// Recomputed each frame from the viewing angle while the sprite is on, and set directly by
    /// SetPinActive; it gates taps.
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
        EventManager.RemoveListener<UIEvent.OnAccessoryTabOpened>(SetPinActive);

        // These two listeners outlive OnDisable and are only removed on tab close, so destroying
        // the object also removes them.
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
        // For example, 10 degrees gives full opacity and 60 degrees gives alpha 0.5. From 67.5
        // degrees up the pin is invisible and ignores taps.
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
        // The tapped pin's container, not this pin's. Only root-tier taps are handled.
        AccessoryContainer container = e.pin.container;
        if (container.tier == AccessoryContainer.Tier.Root)
        {
            // Shows the pin only if the tapped container holds a listed accessory and is this
            // pin's own container. Otherwise the pin hides and reports false.
            if (container.SpawnedAccessory != null && accID.Contains(container.SpawnedAccessory.id) && e.pin.container == this.container)
            {
                SetPinActive(true);
            }
            else
            {
                SetPinActive(false);

                EventManager.TriggerEvent(new UIEvent.StrobeColorPin(false, this));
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
        // Every tab event hides the pin first; visibility then depends on later events.
        SetPinActive(false);

        EventManager.TriggerEvent(new UIEvent.StrobeColorPin(false, this));

        // Registers the selection and menu-pin listeners when the tab opens and drops them when it
        // closes.
        EnableTabListeners(e.isOpen);
    }

    void SetPinActive(UIEvent.OnAccessorySelected e)
    {
        if (accID.Contains(e.accessoryID))
        {
            if (e.container == this.container)
            {
                // Visibility follows selection; a deselect also reports StrobeColorPin(false).
                SetPinActive(e.isSelected);

                if (e.isSelected == false)
                {
                    EventManager.TriggerEvent(new UIEvent.StrobeColorPin(false, this));
                }
            }
        }
    }

    public void OnInteracted()
    {
        if (interactable)
        {
            // The pin is already hidden before StrobeColorPin(true) is reported.
            SetPinActive(false);

            EventManager.TriggerEvent(new UIEvent.StrobeColorPin(true, this));
        }
    }
}
