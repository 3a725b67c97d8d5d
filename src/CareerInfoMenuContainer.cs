/*
 * Shows career popups in response to events. Awake subscribes to the income popup, career-complete
 * popup and ad-loader events, and OnDestroy removes those subscriptions and unregisters the float
 * unit button. The income popup rebinds its buttons on each event, fills its texts through
 * MultilanguageText parameters, then marks the current scene as visited on the last route and
 * saves it. The completion popup registers the float unit, adds one table row per career
 * statistic, and its OK button exits the game and resets the mode state.
 */
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Core;
using System;
using System.Globalization;

public class CareerInfoMenuContainer : MonoBehaviour 
{
    [Header("UI Menu Object")]
    [SerializeField] private GameObject incomeMenu;
    [SerializeField] private GameObject careerCompleteMenu;
	[SerializeField] private GameObject popupAdLoader;

	[Header("Popup Narik")]
	[SerializeField] private Text titleText;
    [SerializeField] private Text infoText;
    [SerializeField] private Text totalPassengerText;
    [SerializeField] private Text totalIncomeText;
    [SerializeField] private Text oldIncomeText;
    [SerializeField] private Text newIncomeText;
    [SerializeField] private Button rejectButton;
    [SerializeField] private Button approveButton;
    [SerializeField] private Button continueButton;

    [Header("Popup Finish Narik")]
    [SerializeField] private Transform tableContainer;
    [SerializeField] private GameObject itemPrefab;
    [SerializeField] private Button okButton;
	[SerializeField] private Button floatUnitButton;

	void Awake () 
	{
        EventManager.AddListener<UIEvent.ShowIncomePopupUI>(ShowPopupInfo);
        EventManager.AddListener<UIEvent.ShowCareerCompletePopupUI>(ShowPopupInfoComplete);
        EventManager.AddListener<UIEvent.ShowAdLoader>(ShowAdLoader);
	}
    
	// Use this for initialization
	void Start () 
	{
	}

    private void OnDestroy()
    {
        EventManager.RemoveListener<UIEvent.ShowIncomePopupUI>(ShowPopupInfo);
        EventManager.RemoveListener<UIEvent.ShowCareerCompletePopupUI>(ShowPopupInfoComplete);
		EventManager.RemoveListener<UIEvent.ShowAdLoader>(ShowAdLoader);
		GameController.Instance.greedyManager.UnregisterFloatUnit (floatUnitButton);
    }

	/// <summary>
	/// Registers the button under the unit id looked up for "CareerFloat"; the two callbacks let
	/// GreedyManager show or hide it. Runs each time the completion popup opens.
	/// </summary>
	void ApplyFloatUnit() {
		GreedyManager greedyManager = GameController.Instance.greedyManager;
		greedyManager.RegisterFloatUnit (floatUnitButton, greedyManager.getUnitID("CareerFloat"), () => {
			floatUnitButton.gameObject.SetActive(true);
		}, () => {
			floatUnitButton.gameObject.SetActive(false);
		});
	}

    private void ShowPopupInfo(UIEvent.ShowIncomePopupUI e)
    {
        // Clearing first keeps earlier events' callbacks from stacking. Approve leaves the menu
        // open and only calls onBonusTaken, while reject hides it before onComplete.
        approveButton.onClick.RemoveAllListeners();
        rejectButton.onClick.RemoveAllListeners();

        approveButton.onClick.AddListener(() =>
        {
            e.onBonusTaken();
        });

        rejectButton.onClick.AddListener(() =>
        {
            incomeMenu.SetActive(false);
            e.onComplete();
        });

        if (e.active)
        {
            infoText.GetComponent<MultilanguageText>().SetLanguageParam(new string[] { e.currentStation });
            totalPassengerText.GetComponent<MultilanguageText>().SetLanguageParam(new string[] { e.totalPassenger.ToString() });
            // "n0" under id-ID prints whole numbers with '.' grouping, e.g. 1234567 as
            // "1.234.567"; the new income shown is twice the total.
            totalIncomeText.GetComponent<MultilanguageText>().SetLanguageParam(new string[] { e.totalIncome.ToString("n0", new CultureInfo("id-ID")) });
           
            oldIncomeText.GetComponent<MultilanguageText>().SetLanguageParam(new string[] { e.totalIncome.ToString("n0", new CultureInfo("id-ID")) });
            newIncomeText.GetComponent<MultilanguageText>().SetLanguageParam(new string[] { (e.totalIncome * 2).ToString("n0", new CultureInfo("id-ID")) });
        }
        // Runs even when e.active is false, so a hiding event still records the station and saves
        // the route.
        GameController.Instance.gameMode.LastRoute.VisitStation(GameController.Instance.sceneController.CurrentScene.Name);
        GameController.Instance.gameMode.SaveRoute();
        incomeMenu.SetActive(e.active);
    }
    
    private void ShowPopupInfoComplete(UIEvent.ShowCareerCompletePopupUI e)
    {
		ApplyFloatUnit ();
        okButton.onClick.RemoveAllListeners();

        // Hides the popup, exits through the UI controller, then resets the game mode state, in
        // that order.
        okButton.onClick.AddListener(() =>
        {
            careerCompleteMenu.SetActive(false);
            GameController.Instance.uiController.ExitGame();
            GameController.Instance.gameMode.ResetState();
        });

        for (int i = 0; i < e.careerStatistics.Count; i++)
        {
            // One row per statistic, filled by its CareerInfoListComponent.
            GameObject obj = Instantiate(itemPrefab, tableContainer, false);
            CareerInfoListComponent infoComponent = obj.GetComponent<CareerInfoListComponent>();
            infoComponent.SetData(e.careerStatistics[i]);
        }

        careerCompleteMenu.SetActive(true);
    }

	private void ShowAdLoader(UIEvent.ShowAdLoader e)
	{
		bool isActive = e.show;
		popupAdLoader.SetActive(isActive);
	}

	/// <summary>
	/// Calls the passenger controller's RemoveTapdaqDelegates before hiding; the event-driven
	/// ShowAdLoader only toggles visibility.
	/// </summary>
	public void ClosePopupAdLoader()
	{
		GameController.Instance.passengerController.RemoveTapdaqDelegates ();
        popupAdLoader.SetActive(false);
	}
}
