/*
 * Fetches one of three wealth leaderboards (all time, monthly, weekly) from the backend through
 * EventManager events and hands the result to the matching tab. A LeaderboardTabMenu sets
 * SelectedLeaderboard when it is enabled and then calls LoadLeaderboard. LoadLeaderboard shows a
 * loading indicator and fires a GetLeaderboard request keyed by a statistic name. On success the
 * array is stored in that period's field and RefreshLeaderboard pushes it into the tab. On failure
 * the loading indicator is hidden and an error popup offers a retry, and changing the
 * around-player toggle reloads the current selection.
 */
using UnityEngine;
using UnityEngine.UI;

using BusSimulator.Menu;

public class LeaderboardMenu : MenuController
{
    public enum ActiveLeaderboard
    {
        AllTime, Bulanan, Mingguan
    }


    /// <summary>
    /// Decides both which statistic is requested and which tab receives the data, so it has to be
    /// set before LoadLeaderboard runs.
    /// </summary>
    public ActiveLeaderboard SelectedLeaderboard = ActiveLeaderboard.Mingguan;
    /// <summary>
    /// Passed unchanged to every GetLeaderboard request as the number of entries to fetch.
    /// </summary>
    public int ItemCount;
    public LeaderboardTabMenu TabKekayaanAllTime;
    public LeaderboardTabMenu TabKekayaanBulanan;
    public LeaderboardTabMenu TabKekayaanMingguan;

    /// <summary>
    /// One cache per period, each null until its first successful load; RefreshLeaderboard passes
    /// these arrays on as they are.
    /// </summary>
    private LeaderboardItemData[] KekayaanAllTime;
    private LeaderboardItemData[] KekayaanBulanan;
    private LeaderboardItemData[] KekayaanMingguan;

    public Toggle ToggleArroundPlayer;

    private void Awake()
    {
        // The toggle hands its new bool straight to the private overload, so flipping it reloads
        // the selected leaderboard with or without the around-player option.
        ToggleArroundPlayer.onValueChanged.AddListener(LoadLeaderboard);
    }  

    #region Load

    private void RetryGetLeaderboard()
    {
        // Turning the object off and on again makes Unity run OnDisable and OnEnable on it and its
        // active descendants, so a tab among them starts a fresh load through its OnEnable.
        gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    private void CloseLeaderboard()
    {
    }

    private void LoadLeaderboardFail()
    {
        // The loading indicator is hidden before the error popup is shown, so the popup does not
        // appear with the indicator still up.
        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam
        {
            mode = PopupMode.Error,
            title = "popuptitle_leaderboard",
            message = "popup_loadleaderboard_error",
            actions = new System.Collections.Generic.List<PopupAction>()
                    {
                        new PopupAction("popup_tryagain", RetryGetLeaderboard),
                        new PopupAction("popup_cancel", CloseLeaderboard)
                    }
        }));
    }

    private void EndLoadLeaderboard()
    {
        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));

        // RefreshLeaderboard reads SelectedLeaderboard when the callback fires, not when the
        // request was sent.
        RefreshLeaderboard();
    }

    private void RefreshLeaderboard()
    {
        if (SelectedLeaderboard == ActiveLeaderboard.AllTime)
        {
            TabKekayaanAllTime.SetItems(KekayaanAllTime);
        }
        else if (SelectedLeaderboard == ActiveLeaderboard.Bulanan)
        {
            TabKekayaanBulanan.SetItems(KekayaanBulanan);
        }
        else if (SelectedLeaderboard == ActiveLeaderboard.Mingguan)
        {
            TabKekayaanMingguan.SetItems(KekayaanMingguan);
        }        
    }

    public void LoadLeaderboard()
    {
        // Public entry point that reads the current toggle state, used by tabs when they are
        // enabled.
        LoadLeaderboard(ToggleArroundPlayer.isOn);
    }

    private void LoadLeaderboard(bool arroundPlayer)
    {
        // When offline, the menu is reset and the header shown, and the method returns before any
        // loading indicator or request.
        if (BusSimulator.BackendController.AccountController.isOfflineError(null, true))
        {
            EventManager.TriggerEvent(new UIEvent.ResetMenu());
            EventManager.TriggerEvent(new UIEvent.ShowDisplayHeader(true, false));
            return;
        }

        EventManager.TriggerEvent(new UIEvent.ShowLoading("Load Leaderboard", LoadingMode.Plain));

        if (SelectedLeaderboard == ActiveLeaderboard.AllTime)
        {
            // The three branches differ only in the statistic name sent and the cache field the
            // result is written to; each success and failure ends in the same two handlers.
            EventManager.TriggerEvent(new BackendEvent.GetLeaderboard(arroundPlayer, "Kekayaan", ItemCount,
                (result) =>
                {
                    KekayaanAllTime = result;

                    EndLoadLeaderboard();
                }, () =>
                {
                    LoadLeaderboardFail();
                }));
        }
        else if (SelectedLeaderboard == ActiveLeaderboard.Bulanan)
        {
            EventManager.TriggerEvent(new BackendEvent.GetLeaderboard(arroundPlayer, "KekayaanBulanan", ItemCount,
                (result) =>
                {
                    KekayaanBulanan = result;

                    EndLoadLeaderboard();
                }, () =>
                {
                    LoadLeaderboardFail();
                }));
        }
        else if (SelectedLeaderboard == ActiveLeaderboard.Mingguan)
        {
            EventManager.TriggerEvent(new BackendEvent.GetLeaderboard(arroundPlayer, "KekayaanMingguan", ItemCount,
                (result) =>
                {
                    KekayaanMingguan = result;

                    EndLoadLeaderboard();
                }, () =>
                {
                    LoadLeaderboardFail();
                }));
        }
    }

    #endregion

    #region Menu Controller

    public override void Show()
    {
        Holder.SetupNavigator(MenusHolder.NavigatorType.Back);

        gameObject.SetActive(true);
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
    }
    #endregion
}
