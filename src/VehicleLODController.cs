/*
 * Shows or hides parts of a vehicle according to the camera mode. Each LODItem flags a Transform
 * as part of the high or low exterior and interior sets, and SetItemsActive enables an item when
 * any of its flags matches an enabled option. Start subscribes to camera-change events, applies
 * the main camera's current mode and moves the player bus's Exterior-layer objects to the Player
 * layer. In multiplayer, a bus that is not the local player's is held at low interior plus high
 * exterior and ignores camera changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class VehicleLODController : MonoBehaviour
{
    [System.Serializable]
    public class LODItem
    {
        public Transform Object;
        [Header("Exterior")]
        public bool HighExterior;
        public bool LowExterior;

        [Header("Interior")]
        public bool HighInterior;
        public bool LowInterior;
    }

    public List<LODItem> items = new List<LODItem>();

    private void Start()
    {
        EventManager.AddListener<GameplayEvent.VehicleCameraChanged>(OnVehicleCameraChanged);

        // This is called for its side effect: for another player's bus in multiplayer it applies
        // the fixed set. Its return value is ignored here.
        IsMultiplayerAndOtherPlayer();

        BusSimulator.CustomEVP.BUSSIDVehicleCameraController bUSSIDVehicleCameraController = Camera.main.GetComponent<BusSimulator.CustomEVP.BUSSIDVehicleCameraController>();
        if (bUSSIDVehicleCameraController != null)
        {
            SetCameraMode(bUSSIDVehicleCameraController.mode);
        }
        SetExteriorPlayerLayer();
    }

    private void OnVehicleCameraChanged(GameplayEvent.VehicleCameraChanged eve)
    {
        if (IsMultiplayerAndOtherPlayer())
        {
            return;
        }
        SetCameraMode(eve.mode);
    }

    private void SetCameraMode(BusSimulator.CustomEVP.BUSSIDVehicleCameraController.Mode mode)
    {
        if (IsMultiplayerAndOtherPlayer())
        {
            return;
        }

        LODOptions options = new LODOptions();
        // Driver view shows the high interior with the low exterior, and the other three named
        // modes show the low interior with the high exterior. Any other mode leaves every option
        // false, which hides every item that has an Object.
        switch (mode)
        {
            case BusSimulator.CustomEVP.BUSSIDVehicleCameraController.Mode.SmoothFollow:
                options.lowInterior = options.highExterior = true;
                break;
            case BusSimulator.CustomEVP.BUSSIDVehicleCameraController.Mode.DriverView:
                options.highInterior = options.lowExterior = true;
                break;
            case BusSimulator.CustomEVP.BUSSIDVehicleCameraController.Mode.FollowTop:
                options.lowInterior = options.highExterior = true;
                break;
            case BusSimulator.CustomEVP.BUSSIDVehicleCameraController.Mode.MouseOrbit:
                options.lowInterior = options.highExterior = true;
                break;
            default:
                break;
        }

        SetItemsActive(options);
    }


    /// <summary>
    /// The listener is removed here so a destroyed controller no longer receives camera-change
    /// events.
    /// </summary>
    private void OnDestroy()
    {
        EventManager.RemoveListener<GameplayEvent.VehicleCameraChanged>(OnVehicleCameraChanged);
    }
    

    public class LODOptions
    {
        public bool highExterior, lowExterior, highInterior, lowInterior;
    }

    public void SetItemsActive(LODOptions options)
    {
        for (int i = 0; i < items.Count; i++)
        {
            LODItem item = items[i];
            // Items whose Object is null are skipped and keep no state.
            if (item.Object != null)
            {
                // For example, an item flagged only LowExterior is shown in DriverView and hidden
                // in SmoothFollow, FollowTop and MouseOrbit.
                if ((item.HighExterior && options.highExterior)
                    || (item.LowExterior && options.lowExterior)
                    || (item.HighInterior && options.highInterior)
                    || (item.LowInterior && options.lowInterior))
                {
                    item.Object.gameObject.SetActive(true);
                }
                else
                {
                    item.Object.gameObject.SetActive(false);
                }
            }
        }
    }

    private bool IsMultiplayerAndOtherPlayer()
    {
        if (GameController.Instance.gameMode == BusSimulator.Modules.GameMode.MULTIPLAYER_MODE && this.gameObject != GameController.Instance.playerBus)
        {
            LODOptions options = new LODOptions();
            options.lowInterior = options.highExterior = true;
            SetItemsActive(options);
            return true;
        }

        return false;
    }

    private void SetExteriorPlayerLayer()
    {
        if (this.gameObject == GameController.Instance.playerBus)
        {
            // Passing true includes inactive children, so hidden LOD parts are moved to the Player
            // layer as well.
            Transform[] trans = GetComponentsInChildren<Transform>(true);
            GameObject go = null;
            for (int i = 0; i < trans.Length; i++)
            {
                if (trans[i] != null)
                {
                    go = trans[i].gameObject;
                    if (go != null && go.layer == LayerMask.NameToLayer("Exterior"))
                    {
                        go.layer = LayerMask.NameToLayer("Player");
                    }
                }
            }
        }
    }
}
