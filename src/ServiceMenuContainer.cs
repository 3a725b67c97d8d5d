/*
 * A crane service panel. Enabling it pauses the game. Its close button resumes play and hides it.
 * CraneService reports the toggle state.
 */
using BusSimulator.Core;
using BusSimulator.Modules;
using UnityEngine;
using UnityEngine.UI;

public class ServiceMenuContainer : MonoBehaviour
{

    public Text title;
    public Text cost;
    public Toggle craneToggle;

    public bool CraneService {
        get {
            return craneToggle.isOn;
        }
    }

    public Button closeButton;
    private UIController _uiManager;

    /// <summary>
    /// The close listener is added on each enable and removed in OnDisable, so reopening does not
    /// stack listeners.
    /// </summary>
    void OnEnable() {
        GameController.Instance.GameState = GameState.ON_PAUSED;
        _uiManager = GameController.Instance.uiController;
        
        closeButton.onClick.AddListener(()=> {
            GameController.Instance.GameState = GameState.ON_GOING;
            gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Start runs only once, so the cost text is filled from the crane transaction data the first
    /// time only. Money uses "{0:n0}", giving thousands separators, e.g. 25000 as "25,000".
    /// </summary>
    void Start() {

        Transaction transaction = Database.GetTransactionData("CraneService");

        if (transaction.Currency == CurrencyType.money) {
            cost.text = "Rp." + string.Format("{0:n0}", transaction.Value);
        } else {
            cost.text = transaction.Value + " emas";
        }
    }

    void OnDisable() {
        closeButton.onClick.RemoveAllListeners();

    }

}
