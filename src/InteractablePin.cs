/*
 * Drives the menu pins used to pick an accessory container on the vehicle while the accessory tab
 * is open. A tab event shows the pins whose accessoryTypes are all compatible with the tab,
 * limited to root-tier pins when rootOnly is set, and it adds or removes the selection and
 * menu-pin listeners. Tapping a visible pin broadcasts MenuPin, and every listening pin reacts to
 * it. The tapped pin hides, the previously tapped pin reappears, and level-tier pins show only
 * when the tapped root container holds their parent accessory. Selecting a parent accessory
 * toggles the child pins and reports item views through OnItemViewToggled.
 */
using UnityEngine;
using System;
using System.Linq;

public class InteractablePin : MonoBehaviour, IInteractable
{
    public enum Side
    {
        Front,
        Rear,
        Left,
        Right,
        /// <summary>
        /// Start sets no direction for Interior and UpdateTransparency skips it. Interior pins
        /// therefore never fade and keep whatever interactable state SetPinActive gave them.
        /// </summary>
        Interior
    }

    public Side side;
    /// <summary>
    /// Each entry must appear in the tab's compatibleTypes before a tab event affects this pin. An
    /// empty array passes every tab.
    /// </summary>
    public int[] accessoryTypes;
    public AccessoryContainer container;

    bool interactable;
    /// <summary>
    /// True on the most recently tapped pin, so a MenuPin from another pin shows it again. Cleared
    /// when the tab closes.
    /// </summary>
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
        if(value)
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
        if(spriteRenderer.enabled)
        {
            UpdateTransparency();
        }
    }

    void UpdateTransparency()
    {
        if (side == Side.Interior)
            return;

        // Uses the same bands as the other pins. For example, 50 degrees gives alpha 0.5 and the
        // pin stays tappable.
        float angle = Vector3.Angle(originalDirection, -transform.forward);

        Color c = color;
        if (angle >= 0 && angle < 22.5f)
        {
            c.a = 1f;

            interactable = true;
        }
        else if(angle >= 22.5f && angle < 45)
        {
            c.a = 0.75f;
            interactable = true;
        }
        else if (angle >= 45f && angle < 67.5f)
        {
            c.a = 0.5f;
            interactable = true;
        }
        else if(angle >= 67.5f)
        {
            c.a = 0;
            interactable = false;
        }
        
        spriteRenderer.color = c;
    }

    void CheckPinActivation(UIEvent.MenuPin e)
    {
        // The tapped pin hides itself here, because OnInteracted only broadcasts. Marking it lets
        // it reappear when a different pin is tapped next.
        if(e.pin == this)
        {
            isPreviousPin = true;

            SetPinActive(false);
        }
        else if(isPreviousPin)
        {
            isPreviousPin = false;

            SetPinActive(true);
        }

        // Only level-tier pins run this step. It comes after the previous-pin step, so a root tap
        // overrides that result. A root tap whose spawned accessory id equals this container's
        // parentAccID shows the pin; any other root tap hides it.
        if (container.tier == AccessoryContainer.Tier.Level)
        {
            AccessoryContainer container = e.pin.container;
            if(container.tier == AccessoryContainer.Tier.Root)
            {
                if (container.SpawnedAccessory != null && container.SpawnedAccessory.id == this.container.parentAccID)
                {
                    SetPinActive(true);
                }
                else
                {
                    SetPinActive(false);
                }
            }
        }
    }

    void SetPinActive(bool value)
    {
        spriteRenderer.enabled = value;
        boxCollider.enabled = value;
        interactable = value;
    }

    void SetPinActive(UIEvent.OnAccessoryTabOpened e)
    {
        // Any incompatible type returns before visibility or listeners change. Such a pin keeps
        // its earlier state and listeners through this tab event.
        for (int i = 0; i < accessoryTypes.Length; i++)
        {
            if(e.compatibleTypes.Contains(accessoryTypes[i]) == false)
            {
                return;
            }
        }

        if(e.rootOnly)
        {
            // With rootOnly, root pins follow the tab state and non-root pins stay hidden.
            if (container.tier == AccessoryContainer.Tier.Root)
            {
                SetPinActive(e.isOpen);
            }
            else
            {
                SetPinActive(false);
            }
        }
        else
        {
            SetPinActive(e.isOpen);
        }

        // Closing the tab forgets the last tapped pin, so no pin is marked as previous when the
        // tab reopens.
        if(!e.isOpen)
        {
            isPreviousPin = false;
        }

        EnableTabListeners(e.isOpen);
    }

    void SetPinActive(UIEvent.OnAccessorySelected e)
    {
        // Only child containers react to selections.
        if (container.parentContainer == null)
            return;

        if (e.accessoryID == container.parentAccID)
        {
            SetPinActive(e.isSelected);
            if(e.isSelected)
            {
                // An item view opens only when both the parent and this container hold a spawned
                // accessory. The key joins the accessory id and the container ID with a hyphen, so
                // id rim3 in container W1 gives rim3-W1.
                if(container.parentContainer.SpawnedAccessory != null && container.SpawnedAccessory != null)
                {
                    string itemKey = container.SpawnedAccessory.id + '-' + container.ID;
                    EventManager.TriggerEvent(new UIEvent.OnItemViewToggled(itemKey, true));
                }
            }
            else
            {
                // On deselect the view closes whenever this container holds an accessory, without
                // checking the parent.
                if(container.SpawnedAccessory != null)
                {
                    string itemKey = container.SpawnedAccessory.id + '-' + container.ID;
                    EventManager.TriggerEvent(new UIEvent.OnItemViewToggled(itemKey, false));
                }
            }
        }
    }

    public void OnInteracted()
    {
        // Only broadcasts. Hiding this pin and showing the previous one happen in
        // CheckPinActivation on every listening pin, this one included.
        if(interactable)
        {
            EventManager.TriggerEvent(new UIEvent.MenuPin(this));
        }
    }
}
