/*
 * Shows a colour pin for its accessory container while the accessory tab is open, fades it by
 * viewing angle and reports taps through UIEvent.ColorPin. OnEnable hides the pin and subscribes
 * to tab open and close events. Each tab event hides the pin again, reports ColorPin(false) and
 * adds or removes the selection and menu-pin listeners to match the tab state. While those
 * listeners are registered, selecting a listed accessory in the same container, or tapping a root
 * menu pin for it, reveals the pin. Update fades the pin while its sprite is on, and a tap hides
 * it and reports ColorPin(true).
 */
using UnityEngine;
using System.Linq;

public class InteractableColorPin : MonoBehaviour, IInteractable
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
    /// Accessory ids this pin serves. The handlers here reveal the pin only when the selected or
    /// spawned id is in this array, so with an empty array none of them shows it.
    /// </summary>
    public string[] accID;
    public AccessoryContainer container;
    
    /// <summary>
    /// Set by SetPinActive and, while the sprite is on, recomputed every frame from the viewing
    /// angle. OnInteracted ignores taps while this is false.
    /// </summary>
    bool interactable;
    bool isPreviousPin;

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
        // Maps the side to the world direction the angle test in UpdateTransparency measures
        // against.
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
        // Vector3.Angle returns 0 to 180 degrees. At 30 degrees the pin gets alpha 0.75 and stays
        // tappable. At 70 degrees it gets alpha 0 and refuses taps, although its collider stays
        // on.
        float angle = Vector3.Angle(originalDirection, -transform.forward);

        // Starts from the tint captured in Awake, so only alpha changes and the base colour is
        // kept.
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
        // This local shadows the field: it holds the tapped menu pin's container, while
        // this.container below is this pin's own. Taps on pins whose container is not root tier
        // are ignored.
        AccessoryContainer container = e.pin.container;
        if (container.tier == AccessoryContainer.Tier.Root)
        {
            if (container.SpawnedAccessory != null && accID.Contains(container.SpawnedAccessory.id) && e.pin.container == this.container)
            {
                SetPinActive(true);
            }
            else
            {
                SetPinActive(false);

                EventManager.TriggerEvent(new UIEvent.ColorPin(false, this));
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
        // A tab event in either direction leaves the pin hidden; only later selection or menu-pin
        // events reveal it.
        SetPinActive(false);

        EventManager.TriggerEvent(new UIEvent.ColorPin(false, this));

        // The selection and menu-pin listeners exist only while the tab is open.
        EnableTabListeners(e.isOpen);
    }

    void SetPinActive(UIEvent.OnAccessorySelected e)
    {
        if (accID.Contains(e.accessoryID))
        {
            if (e.container == this.container)
            {
                // Selecting shows the pin; deselecting hides it and also reports ColorPin(false).
                SetPinActive(e.isSelected);

                if (e.isSelected == false)
                {
                    EventManager.TriggerEvent(new UIEvent.ColorPin(false, this));
                }
            }
        }
    }

    public void OnInteracted()
    {
        if (interactable)
        {
            // The pin is already hidden when the ColorPin(true) handlers run.
            SetPinActive(false);

            EventManager.TriggerEvent(new UIEvent.ColorPin(true, this));
        }
    }
}
