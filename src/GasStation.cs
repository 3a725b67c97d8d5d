/*
 * Runs the refuelling sequence when the player's bus stops inside this trigger. OnTriggerEnter
 * caches the player bus components and starts Wait, which polls until the bus has stopped and then
 * opens the fuel menu through Preparation. The menu calls back StartRefillAnimation, which raises
 * PayFuel, pauses the bus and tweens the camera to zoomPosition. When that tween completes,
 * UpdateText counts up the pump displays, and EndRefillAnimation tweens the camera back.
 * EnableCameraController then sets the bus's fuel to the target level and restores the controls.
 * beingProcessed stops a second sequence from starting while one is running and is cleared on exit
 * or when the menu closes.
 */
using System.Collections;
using System.Collections.Generic;
using BusSimulator.CustomEVP;
using BusSimulator.Modules;
using BusSimulator.UI;
using BusSimulator.Vehicle;
using DG.Tweening;
using EVP;
using TMPro;
using UnityEngine;

public class GasStation : MonoBehaviour
{
    [Tooltip("In Seconds. How long digital text will be updated.")]
    public float updateSpeed;
    [Tooltip("In Liter. How many fuel will be add per update speed")]
    public float refillStep;
    [Tooltip("Wait time in seconds, before refill process started")]
    public float waitTime;

    public AudioClip beginClip;
    public AudioClip processClip;
    public AudioClip endClip;

    public TextMeshPro totalPriceText;
    public TextMeshPro totalFuelText;
    public TextMeshPro priceTopText;
    public TextMeshPro priceBottomText;

    public Transform zoomPosition;
    public Transform zoomTarget;

    /// <summary>
    /// Set on entry and cleared on exit or menu close. Closing the menu while still inside the
    /// trigger does not restart anything, because a new sequence needs a fresh OnTriggerEnter.
    /// </summary>
    bool beingProcessed;
    /// <summary>
    /// Holds the latest Wait coroutine so OnTriggerExit can stop it. Wait reassigns it when it
    /// restarts itself.
    /// </summary>
    Coroutine waiting;

    GameObject bus;
    VehicleController v_controller;
    FuelMenu fuelMenu;
    MachineController fuelBus;
    GameController _gc;
    BUSSIDVehicleCameraController camController;
    BUSSIDRigidbodyPause v_rigidbodyPause;
    /// <summary>
    /// Litres shown on the pump so far. Reset in Preparation and raised in steps by UpdateText.
    /// </summary>
    float current;
    Vector3 oldPosCam;
    float _gasPrice;
    /// <summary>
    /// Fuel level the bus should end with, applied only after the camera returns.
    /// </summary>
    float _fuelFinal;
    AudioSource _audioSource;
    Camera mainCamera;

    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        beingProcessed = false;
        _gc = GameController.Instance;
        mainCamera = Camera.main;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            if (!beingProcessed)
            {
                // The bus components come from GameController's playerBus, not from the collider
                // that entered.
                bus = GameController.Instance.playerBus;
                v_controller = bus.GetComponent<VehicleController>();
                v_rigidbodyPause = bus.GetComponent<BUSSIDRigidbodyPause>();
                beingProcessed = true;
                waiting = StartCoroutine(Wait());
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag != "Player")
            return;

        if (beingProcessed)
        {
            beingProcessed = false;
            // Stops a pending wait so the menu does not open after the bus has driven off.
            StopCoroutine(waiting);
        }

        if (fuelBus != null)
        {
            // fuelBus is set only by Preparation, so this runs only if the menu was reached at
            // least once.
            fuelBus.inSPBU = false;
        }
    }

    IEnumerator Wait()
    {
        // Speed is rounded, so any speed with magnitude below 0.5 counts as stopped. For example,
        // 0.4 rounds to 0 and 0.6 rounds to 1. Polling uses realtime waits, so the time scale does
        // not affect it.
        while (Mathf.RoundToInt(v_controller.speed) != 0)
        {
            yield return new WaitForSecondsRealtime(waitTime);
        }

        // One more waitTime after the bus stops, before the game state is checked.
        yield return new WaitForSecondsRealtime(waitTime);
        if (_gc.GameState == GameState.ON_GOING)
        {
            Preparation();
        }
        else
        {
            // If the game is not ON_GOING, the whole check restarts as a new coroutine, the stop
            // test included. It keeps retrying every waitTime until play resumes or the bus exits.
            waiting = StartCoroutine(Wait());
        }
    }

    void Preparation()
    {
        fuelMenu = _gc.uiController.fuelMenu.GetComponent<FuelMenu>();
        fuelBus = _gc.playerBus.GetComponent<MachineController>();
        fuelBus.inSPBU = true;
        current = 0;
        // Plain assignment replaces any handlers set by another station, so the menu always calls
        // back into the station that opened it.
        fuelMenu.OnCloseMenu = OnMenuClosed;
        fuelMenu.StartRefill = StartRefillAnimation;

        if (fuelMenu != null && fuelBus != null)
        {
            fuelMenu.Capacity = fuelBus.capacity;
            // The level is floored for the menu, so 37.8 litres shows as 37.
            fuelMenu.CurrentLevel = Mathf.FloorToInt((float)fuelBus.FuelLevel);
            fuelMenu.gameObject.SetActive(true);
        }
    }

    private void OnMenuClosed()
    {
        beingProcessed = false;
        fuelMenu.gameObject.SetActive(false);
    }

    void StartRefillAnimation(float gasPrice, float currentFuel)
    {
        if (v_rigidbodyPause != null)
        {
            v_rigidbodyPause.SetPause(true, false);
        }
        _gasPrice = gasPrice;
        // The cost is truncated to an int. For example, 12.34 litres at price 3 is 37.02, and 37
        // is charged.
        int paymentAmount = (int)(fuelMenu.FuelNeeded * gasPrice);
        EventManager.TriggerEvent(new GameplayEvent.PayFuel(paymentAmount));

        // A negative currentFuel means the target is the current level plus FuelNeeded, so a level
        // of 20 with 30 needed gives 50. Otherwise currentFuel itself is the target.
        if (currentFuel < 0)
        {
            _fuelFinal = (float)fuelBus.FuelLevel + fuelMenu.FuelNeeded;
        }
        else
        {
            _fuelFinal = currentFuel;
        }

        // The controls are hidden and the camera controller is disabled so that it does not
        // override the tweened camera.
        _gc.uiController.controllerRig.SetActive(false);
        camController = Camera.main.gameObject.GetComponent<BUSSIDVehicleCameraController>();
        camController.enabled = false;
        oldPosCam = Camera.main.transform.position;
        Camera.main.nearClipPlane = 0.1f;
        // The 3-second move calls RefillProcess when it completes. The 5-second rotation runs
        // separately, so it is still turning toward zoomTarget for about 2 seconds after the
        // counting starts.
        mainCamera.transform.DOMove(zoomPosition.transform.position, 3).OnComplete(RefillProcess).SetEase(Ease.OutQuart);
        Vector3 direction = (zoomTarget.transform.position - zoomPosition.transform.position).normalized;
        Quaternion lookRotation = Quaternion.LookRotation(direction);
        mainCamera.transform.DORotate(lookRotation.eulerAngles, 5, RotateMode.Fast);
        // Must come after _gasPrice is set, because the price texts read it.
        ResetGasMachine();
    }

    void EndRefillAnimation()
    {
        mainCamera.transform.DOMove(oldPosCam, 3f)
                    .OnComplete(EnableCameraController);
    }

    void EnableCameraController()
    {
        // Passes the difference between the target and the current level. With a target of 50 and
        // a level of 20, 30 is passed.
        fuelBus.UpdateFuel(_fuelFinal - (float)fuelBus.FuelLevel);
        if (camController != null)
        {
            camController.enabled = true;
        }

        _gc.uiController.controllerRig.SetActive(true);
        // The pause is lifted only when the engine is on; otherwise the bus stays paused.
        if (fuelBus.engineState == VehicleState.ENGINE_ON && v_rigidbodyPause != null)
            v_rigidbodyPause.pause = false;

    }

    void RefillProcess()
    {
        StartCoroutine(UpdateText(fuelMenu.FuelNeeded));
    }

    IEnumerator UpdateText(float total)
    {
        PlayClip(this.beginClip, false);
        // beginClip's length is read directly, so beginClip must be assigned even though PlayClip
        // tolerates null. This wait uses scaled time, unlike the realtime waits elsewhere.
        yield return new WaitForSeconds(beginClip.length + 1);

        PlayClip(this.processClip, true);
        // The last step is clamped to the total. With a total of 10 and a step of 3, the displays
        // read 3, 6, 9, then 10. A total of 0 or less skips the loop.
        while (current < total)
        {
            current += refillStep;
            if (current > total)
                current = total;
            UpdateGasMachine();
            yield return new WaitForSecondsRealtime(updateSpeed);
        }

        StopClip();
        PlayClip(endClip, false);
        EndRefillAnimation();
    }

    void ResetGasMachine()
    {
        totalPriceText.text = "0";
        totalFuelText.text = "0";
        // Rounded to a whole number and right-aligned in five characters, so 12.6 shows as "
        // 13".
        priceTopText.text = string.Format("{0,5:0}", _gasPrice);
        priceBottomText.text = string.Format("{0,5:0}", _gasPrice * fuelMenu.FuelNeeded);
    }

    void UpdateGasMachine()
    {
        // The same rounding, right-aligned in six characters.
        totalPriceText.text = string.Format("{0,6:0}", current * _gasPrice);
        totalFuelText.text = string.Format("{0,6:0}", current);
    }

    void PlayClip(AudioClip clip, bool loop)
    {
        // Looping is set even when the clip is null and nothing plays.
        _audioSource.loop = loop;
        if (clip != null)
        {
            _audioSource.clip = clip;
            _audioSource.Play();
        }
    }

    void StopClip()
    {
        _audioSource.Stop();
    }
}
