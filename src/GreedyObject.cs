/*
 * Billboard component that switches between a direct board and an admob board depending on whether
 * the SDK delivered an ad for its id. It listens for the availability events raised by
 * GreedyRegistration and matches them by id. It keeps an active flag that GreedyNativeTrigger
 * reads to decide whether to show the HUD ad.
 */
using UnityEngine;
using BusSimulator.UI;

public class GreedyObject : MonoBehaviour
{
    public string id;
    public GameObject directBoard;
    public GameObject admobBoard;
    public AdsDisplay display;
    /// <summary>
    /// True only when the admob board is active in the hierarchy and its texture is not the
    /// transparent placeholder.
    /// </summary>
    public bool active;

    GreedyManager _gm;
    HUDController _hud;

    Collider _collider;
    GreedyNativeTrigger greedyTrigger;

    public enum AdsDisplay
    {
        Direct,
        Admob
    }

    private void Awake()
    {
        _gm = GameController.Instance.greedyManager;
        _collider = this.GetComponentInChildren<Collider>();
        if (GameController.Instance.uiController != null)
        {
            _hud = GameController.Instance.uiController.CarInput;
        }

        EventManager.AddListener<GameplayEvent.AdsObjectAvailable>(OnAdsAvailable);
        EventManager.AddListener<GameplayEvent.AdsObjectUnavailable>(OnAdsUnavailable);
    }

    private void OnDestroy()
    {
        EventManager.RemoveListener<GameplayEvent.AdsObjectAvailable>(OnAdsAvailable);
        EventManager.RemoveListener<GameplayEvent.AdsObjectUnavailable>(OnAdsUnavailable);
    }

    /// <summary>
    /// Switching to Direct deactivates the admob board, so after a switch active comes out false
    /// here.
    /// </summary>
    void OnAdsUnavailable(GameplayEvent.AdsObjectUnavailable evt)
    {
        if (evt.id == id)
        {
            Resetup(AdsDisplay.Direct);
            active = _gm.IsNativeAdsActive(admobBoard);
            Debug.Log("greedy object - on admob unavailable called");
        }
    }

    void OnAdsAvailable(GameplayEvent.AdsObjectAvailable evt)
    {
        if (evt.id == id)
        {
            // GreedyRegistration sets the branded texture before raising this event, so once the
            // admob board is enabled the active check sees the new texture.
            Resetup(AdsDisplay.Admob);
            active = _gm.IsNativeAdsActive(admobBoard);

            //prevent triggerAd spamming
            if (_collider != null)
            {
                _collider.enabled = false;
                _collider.enabled = true;
            }
            Debug.Log("greedy object - on admob available called");
        }
    }

    /// <summary>
    /// Acts only when the display changes, so the inspector value of display must match which board
    /// starts active.
    /// </summary>
    void Resetup(AdsDisplay targetDisplay)
    {
        if (display != targetDisplay)
        {
            display = targetDisplay;
            if (display == AdsDisplay.Direct)
            {
                directBoard.SetActive(true);
                admobBoard.SetActive(false);
            }
            else
            {
                directBoard.SetActive(false);
                admobBoard.SetActive(true);
            }
        }
    }
}
