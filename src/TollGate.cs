/*
 * Runs a toll or port gate: a trigger that keeps a barrier shut, serves AI traffic cars on its
 * own, and charges the player before lifting the bar. Trigger callbacks fill payingObjects and
 * carList. For the player, the gate shows a tap notification, then a payment popup, then either an
 * online payment request, a fixed offline amount or a rewarded ad. The success paths raise a
 * global TollPaid event, and OnTollPaid opens the bar only when the event's gate id matches this
 * gate. Whenever payingObjects empties, the gate closes and all four player flags are cleared
 * together; a two-second loop also runs this check.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using BusSimulator.Modules;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Globalization;

public class TollGate : MonoBehaviour
{
    [SerializeField] private TollPayingArea payingArea;
    [SerializeField] private TollButton tollButton;
    [SerializeField] private GameObject tapSign;
    /// <summary>
    /// Amount sent with TollPaid when no online payment runs. That covers modes where IsPayToll is
    /// false, and free and multiplayer modes when the ad button is used.
    /// </summary>
    private const int OFFLINE_PAYMENT = 15000;
    public string tollGateId;
    /// <summary>
    /// When false, a player standing in the paying area is let through at once, with no
    /// notification and no charge.
    /// </summary>
    public bool isPayingGate;
    private AIBody currentAICar;
    public GameObject Bar;
    public GameObject RedLight;
    public GameObject GreenLight;
    /// <summary>
    /// Seconds an AI car is held braking. The bar starts opening once one second or less remains,
    /// so with 3 it rises after about 2 seconds.
    /// </summary>
    public float serviceTime = 3f;
    /// <summary>
    /// Elapsed time of the car being served. OnTriggerExit reads it to decide whether traffic
    /// leaving the trigger should close the bar.
    /// </summary>
    private float currentServicingCarTime;
    /// <summary>
    /// Every AI car that entered is added here, but only the newest is served; the count tells exit
    /// handling whether cars are still near the gate.
    /// </summary>
    private List<AIBody> carList = new List<AIBody>();
    /// <summary>
    /// Objects inside this trigger. Destroyed or inactive entries are pruned, and when the list
    /// empties the gate closes and the player state resets.
    /// </summary>
    private List<GameObject> payingObjects = new List<GameObject>();
    private bool isGateOpening;
    private bool isGateClosed;
    public Vector3 openRotation;
    public Vector3 closeRotation;
    /// <summary>
    /// playerPaying blocks a new payment attempt while one is in progress. playerPaid blocks
    /// re-prompting once the bar has opened. playerDetected enables the tap button, and
    /// playerPrompted stops a second popup while one is showing.
    /// </summary>
    private bool playerPaying;
    private bool playerDetected;
    private bool playerPaid;
    private bool playerPrompted;
    private Coroutine evaluatePlayingLoop;
    private Coroutine serverPlayerProcess;
    private Coroutine serveCarAIProcess;
    private Coroutine gateRoutine;
    private string playerId;
    /// <summary>
    /// Set by PreparePayment just before the popup. The transaction id looks up the fee in
    /// Database, and the multiplier scales it.
    /// </summary>
    private string transactionId = "TollFee";
    private PaymentType paymentType;
    private int paymentMultiplier = 1;

    public enum PaymentType {
        Port_PerPerson,
        Toll_PerVehicle
    }

    void Start()
    {
        // The gate starts shut with the red light on, matching isGateClosed, which the player
        // branch of OnTriggerStay requires.
        RedLight.SetActive(true);
        GreenLight.SetActive(false);
        isGateClosed = true;

        SetupPaymentType();

        EventManager.AddListener<GameplayEvent.ReloginSuccess>(OnReloginSuccess);
        EventManager.AddListener<GameplayEvent.TollPaid>(OnTollPaid);
        EventManager.AddListener<GameplayEvent.OpenTollGate>(OnOpenTollGate);
        // The periodic pruning catches objects that were disabled or destroyed while inside the
        // trigger.
        this.evaluatePlayingLoop = StartCoroutine(EvaluatePayingObjectsRoutine());
        
        // Outside a Photon room playerId stays null, and the TollPaid events carry that null id.
        if(PhotonNetwork.inRoom && PhotonNetwork.player != null) {
            this.playerId = PhotonNetwork.player.UserId;
        }
    }

    public void PreparePayment()
    {
        switch(paymentType) {
            case PaymentType.Toll_PerVehicle:
                transactionId = "TollFee";
                paymentMultiplier = 1;
                break;
            
            case PaymentType.Port_PerPerson:
                transactionId = "PortPerPassengerFee";
                // The port fee is charged per head. In career mode it counts the passengers on the
                // bus plus 2, so 3 passengers give 5; other modes always charge for 2.
                paymentMultiplier = GameController.Instance.gameMode ==  GameMode.CAREER_MODE ? GameController.Instance.passengerController.passengerOnBus.Count + 2 : 2;
                break;
        }
    }

    public void SetupPaymentType() {
        RouteSceneController activeRouteScene = GameObject.FindObjectOfType<RouteSceneController>();
        MapMenu.MapTrack currentSceneData = activeRouteScene.CurrentScene;

        // An area that is neither PORT nor TOLL leaves paymentType at its default, Port_PerPerson,
        // the enum's first value.
        if(currentSceneData.AreaType == BusSimulator.Core.AreaType.PORT) {
            paymentType = PaymentType.Port_PerPerson;
        }

        else if(currentSceneData.AreaType == BusSimulator.Core.AreaType.TOLL) {
            paymentType = PaymentType.Toll_PerVehicle;
        }
    }

    void OnDestroy()
    {
        // The listeners added in Start are removed so events raised after destruction don't reach
        // this gate.
        EventManager.RemoveListener<GameplayEvent.ReloginSuccess>(OnReloginSuccess);
        EventManager.RemoveListener<GameplayEvent.TollPaid>(OnTollPaid);
        EventManager.RemoveListener<GameplayEvent.OpenTollGate>(OnOpenTollGate);
        if(this.serveCarAIProcess != null) {
            StopCoroutine(this.serveCarAIProcess);
        }

        if(this.serverPlayerProcess != null) {
            StopCoroutine(this.serverPlayerProcess);
        }

        if(this.evaluatePlayingLoop != null) {
            StopCoroutine(this.evaluatePlayingLoop);
        }

        StopAllCoroutines();
    }

    IEnumerator ServeCarAI()
    {
        float elapsedTime = 0f;
        bool carExist = true;
        // The loop ends when the service time is used up or when the served car is gone or
        // disabled; in the second case the bar is closed.
        while(elapsedTime < this.serviceTime && carExist) {
            if(currentAICar != null && currentAICar.gameObject.activeInHierarchy) {
                // The car is braked every frame so it waits at the bar for the whole service.
                currentAICar.GetTraffic().ForceBrake();
                elapsedTime += Time.deltaTime;
                this.currentServicingCarTime = elapsedTime;
                // isGateOpening makes the opening start only once. With serviceTime 3 it starts
                // when elapsed reaches 2.
                if(this.serviceTime - elapsedTime <= 1f && !isGateOpening) {
                    RedLight.SetActive(false);
                    GreenLight.SetActive(true);
                    isGateOpening = true;
                    RotateBar(Bar.transform, openRotation, 1f,() => {
                        isGateClosed = false;
                    });
                }
                yield return null;
            } else {
                CloseGate();
                carExist = false;
            }
        }
        yield return null;
    }

    IEnumerator ServeCarPlayer()
    {
        yield return null;

        RedLight.SetActive(false);
        GreenLight.SetActive(true);
        isGateOpening = true;
        RotateBar(Bar.transform, openRotation, 1f,() => {
            isGateClosed = false;
        });
        // Setting playerPaid stops the trigger and BtnCancelOnClick from prompting again until the
        // gate resets.
        playerPaid = true;
    }

    void OnTriggerEnter(Collider other)
    {
        EvaluatePayingObjects();
    }

    void OnTriggerStay(Collider other)
    {

        // This runs on every frame of contact. The payingObjects check makes sure each car is
        // registered and served only once.
        if(other.tag == "TrafficCar") {
            EvaluatePayingObjects();

            AIBody aiBody = other.GetComponent<AIBody>();
            if(aiBody != null && !payingObjects.Contains(other.gameObject)) {
                payingObjects.Add(other.gameObject);
                carList.Add(aiBody);
                currentAICar = aiBody;
                // A newly arrived car restarts service, which drops the earlier car's timer.
                if(serveCarAIProcess != null)StopCoroutine(this.serveCarAIProcess);
                this.serveCarAIProcess = StartCoroutine(ServeCarAI());
            }
        } else if(other.tag == "OtherPlayer") {
            // Other players are only tracked so the gate doesn't count as empty; they are never
            // charged here.
            EvaluatePayingObjects();
            if(!payingObjects.Contains(other.gameObject)) {
                payingObjects.Add(other.gameObject);
            }
        } else if(other. tag == "Player" && isGateClosed && !isGateOpening && !playerPaid && !playerPaying) {
            EvaluatePayingObjects();
            playerDetected = true;
            if(!payingObjects.Contains(other.gameObject) && payingArea.payingObjects.Contains(other.gameObject)) {
                payingObjects.Add(other.gameObject);
                if(payingArea.payingObjects.Contains(other.gameObject)) {
                    if(isPayingGate) {
                        ShowPayNotification();
                    } else {
                        if(serverPlayerProcess != null) {
                            StopCoroutine(this.serverPlayerProcess);
                        }
                        this.serverPlayerProcess = StartCoroutine(ServeCarPlayer());
                    }
                }
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if(other.tag == "TrafficCar") {
            EvaluatePayingObjects();

            AIBody aiBody = other.GetComponent<AIBody>();
            if(aiBody != null) {
                carList.Remove(aiBody);
                // The gate closes when no cars remain, or when the served car has more than a
                // second left. For example, with serviceTime 3 and 1.5 elapsed, 1.5 > 1 closes it;
                // with 2.5 elapsed, 0.5 keeps it open for that car.
                if((carList.Count > 0 && (this.serviceTime - this.currentServicingCarTime) > 1f) || carList.Count <= 0) {
                    CloseGate();
                }
            }
        } else if(other.tag == "OtherPlayer") {
            EvaluatePayingObjects();
            // Another player leaving resets the whole gate, including the local player's flags.
            ResetGate();
        } else if(other.tag == "Player") {
            EvaluatePayingObjects();
            // This uses the same rule as for traffic. If no car is being served near its end, the
            // gate resets and the notification is hidden.
            if((carList.Count > 0 && (this.serviceTime - this.currentServicingCarTime) > 1f || carList.Count <= 0)) {
                ResetGate();
                HidePayNotification();
            }
        }

        // Removal runs for every tag, after the checks above.
        payingObjects.Remove(other.gameObject);
    }

    void ResetGate()
    {
        // Unlike CloseGate alone, this also clears all player flags, so the next entry gets
        // prompted again.
        CloseGate();
        playerPaid = false;
        playerPaying = false;
        playerDetected = false;
        playerPrompted = false;
    }

    void CloseGate()
    {
        RedLight.SetActive(true);
        GreenLight.SetActive(false);
        if(Bar.transform != null) {
            RotateBar(Bar.transform, closeRotation, 1f,() => {
                isGateClosed = true;
            });
        }
        // Clearing isGateOpening lets ServeCarAI open the bar again, and lets the player branch of
        // OnTriggerStay start again once the bar is reported shut.
        isGateOpening = false;
    }

    /// <summary>
    /// playerPaying is set before the request so the tap button and the trigger cannot start a
    /// second payment meanwhile; a refused or failed payment clears it.
    /// </summary>
    void BtnSubmitOnClick() {
        playerPrompted = false;
        playerPaying = true;
        
        // The online path sends a TollPayment request with two callbacks: the first gets a result,
        // and the second runs when the request itself fails.
        if(GameController.Instance.gameMode.IsPayToll()) {
            EventManager.TriggerEvent(new UIEvent.ShowLoading("Process payment", LoadingMode.Plain, true, null));
            EventManager.TriggerEvent(new GameplayEvent.TollPayment(transactionId, paymentMultiplier, (result) => {
                if(result.isSuccess) {
                    // The reported amount is fee × multiplier; a fee of 10000 with multiplier 5
                    // gives 50000. OnTollPaid then opens this gate when the ids match.
                    EventManager.TriggerEvent(new GameplayEvent.TollPaid(Database.GetTransactionData(transactionId).Value * paymentMultiplier, tollGateId, playerId));
                } else {
                    Debug.LogError(result.errorMessage); 
                    playerPaying = false;
                    if(this.paymentType == PaymentType.Toll_PerVehicle) {
                        // OK on the refusal popup goes to BtnCancelOnClick, which offers the tap
                        // notification again.
                        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam(){
                            mode = PopupMode.Error,
                            title = "popuptitle_tollpayment",
                            message = "warning_shop_error_out_money",
                            actions = new List<PopupAction>() { new PopupAction("popup_ok", BtnCancelOnClick, false, false, null)}
                        }));
                    } else if(this.paymentType == PaymentType.Port_PerPerson) {
                        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam(){
                            mode = PopupMode.Error,
                            title = "popuptitle_portpayment",
                            message = "warning_shop_error_out_money",
                            actions = new List<PopupAction>() { new PopupAction("popup_ok", BtnCancelOnClick, false, false, null)}
                        }));
                    }
                }

                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            }, () => {
                // On request failure, the try-again button reopens the payment popup directly,
                // without going through the notification.
                Debug.Log("TOLL PAYMENT FAILED");
                playerPaying = false;
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                if(this.paymentType == PaymentType.Toll_PerVehicle) {
                    EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam() {
                        mode = PopupMode.Error,
                        title = "popuptitle_tollpayment",
                        message = "toll_payment_fail",
                        showCloseButton = false,
                        actions = new List<PopupAction>() {new PopupAction ("popup_tryagain", TollPaymentPopup) }
                    }));
                } else if(this.paymentType == PaymentType.Port_PerPerson) {
                    EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam() {
                        mode = PopupMode.Error,
                        title = "popuptitle_portpayment",
                        message = "port_payment_fail",
                        showCloseButton = false,
                        actions = new List<PopupAction>() {new PopupAction ("popup_tryagain", TollPaymentPopup) }
                    }));
                }

                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            }));
        } else {
            // Offline, payment succeeds at once with the fixed amount.
            EventManager.TriggerEvent(new GameplayEvent.TollPaid(TollGate.OFFLINE_PAYMENT, tollGateId, playerId));
        }
    }

    /// <summary>
    /// Closing the popup or dismissing an error brings back the tap notification unless the player
    /// has already paid.
    /// </summary>
    void BtnCancelOnClick() {
        this.playerPrompted = false;
        if(!this.playerPaid) {
            ShowPayNotification();
        }
    }

    void TollButtonOnClicked()
    {   
        // A tap counts only while the player is in the paying spot, with no payment running and no
        // popup already open.
        if(!playerDetected) return;
        if(playerPaying) return;
        if(playerPrompted) return;
        // PreparePayment must run before the popup, because the popup reads transactionId and
        // paymentMultiplier.
        this.PreparePayment();
        HidePayNotification();
        TollPaymentPopup();   
    }

    void TollPaymentPopup()
    {
        playerPrompted = true;
        string displayedText = string.Empty; 
        Transaction feeData = Database.GetTransactionData(this.transactionId);
        // A negative fee shows no price.
        if(feeData.Value >= 0) {
            if(feeData.Currency == CurrencyType.money) {
                if(paymentType == PaymentType.Toll_PerVehicle) {
                    // The id-ID culture uses '.' as the group separator, so 15000 shows as 15.000.
                    displayedText = "Rp. " + string.Format(new CultureInfo("id-ID"), "{0:N0}", feeData.Value);
                } else if(paymentType == PaymentType.Port_PerPerson) {
                    // Port prices show the total for all heads, e.g. 5000 × 5 shows 25.000.
                    float total = feeData.Value * paymentMultiplier;
                    string totalText = string.Format(new CultureInfo("id-ID"), "{0:N0}", total);
                    displayedText = "Rp. " + totalText;
                }
            } else if(feeData.Currency == CurrencyType.gold) {
                // Gold is shown as the base fee, without the multiplier.
                displayedText = feeData.Value.ToString() + " Gold";
            }
        } else {
            displayedText = string.Empty;
        }

        PopupParam toShow = new PopupParam();
        toShow.mode = PopupMode.Notification;
        toShow.translateLanguage = false;
        toShow.showCloseButton = true;
        if(this.paymentType == PaymentType.Toll_PerVehicle) {
            toShow.title = GameController.Instance.GetLanguage("popuptitle_tollpayment");
            toShow.message = GameController.Instance.GetLanguage("popup_paymentalt");
        } else {
            toShow.title = GameController.Instance.GetLanguage("popuptitle_portpayment");
            // The per-person message is filled with the head count and the single fee.
            toShow.message = string.Format(GameController.Instance.GetLanguage("popup_paymentalt_perPerson"), paymentMultiplier, feeData.Value);
        }

        toShow.closeAction = BtnCancelOnClick;

        // Paying modes offer two buttons, pay money or watch an ad. Other modes offer one button
        // labelled free, whose click takes the offline branch of BtnSubmitOnClick.
        if(GameController.Instance.gameMode.IsPayToll()) {
            string paymentText = GameController.Instance.GetLanguage("popup_paymentalt_money") + "\n" + string.Format("<size=18><color={0}>{1}</color></size>", "#FF0000FF", displayedText);
            
            toShow.actions = new List<PopupAction>() { new PopupAction(paymentText, BtnSubmitOnClick, false, true) };

            string watchText = "\t\t" + GameController.Instance.GetLanguage("popup_paymentalt_ad");
            PopupAction.ButtonImage img = new PopupAction.ButtonImage();
            img.spriteName = "icon_play";
            img.position = new Vector2(-23.5f, 0f);
            img.size = new Vector2(30f, 30f);
            toShow.actions.Add(new PopupAction(watchText, WatchRewardedAd, false, true, new Color32(0, 188, 32, 255), img));
        } else {
            displayedText = GameController.Instance.GetLanguage("popup_paymentalt_free");
            string paymentText = GameController.Instance.GetLanguage("popup_paymentalt_money") + "\n" + string.Format("<size=18><color={0}>{1}</color></size>", "#FF0000FF", displayedText);
            toShow.actions = new List<PopupAction>() { new PopupAction(paymentText, BtnSubmitOnClick, false, true) };
        }
        
        EventManager.TriggerEvent(new UIEvent.ShowPopup(toShow));
    }

    void OnReloginSuccess(GameplayEvent.ReloginSuccess eve)
    {
        // A payment interrupted by a re-login gets its popup shown again.
        if(playerPaying && !playerPaid) {
            TollPaymentPopup();
        }
    }

    void ShowPayNotification()
    {
        tapSign.SetActive(true);
        string notificationMessage = string.Empty;
        if(this.paymentType == PaymentType.Toll_PerVehicle) {
            notificationMessage = GameController.Instance.GetLanguage("toll_payment_notification");
        } else if(this.paymentType == PaymentType.Port_PerPerson) {
            notificationMessage = GameController.Instance.GetLanguage("port_payment_notification");
        }
        // Tapping the notification calls TollButtonOnClicked.
        EventManager.TriggerEvent(new UIEvent.ShowNotification(notificationMessage, TollButtonOnClicked));
    }

    void HidePayNotification()
    {
        tapSign.SetActive(false);
        EventManager.TriggerEvent(new UIEvent.HideNotification());
    }

    void EvaluatePayingObjects()
    {
        // The walk goes backwards so removals don't shift entries that are not yet checked.
        for (int i = this.payingObjects.Count - 1; i >= 0; i--)
        {
            if(this.payingObjects[i] == null) {
                this.payingObjects.Remove(this.payingObjects[i]);
            } else if(!this.payingObjects[i].activeInHierarchy) {
                this.payingObjects.Remove(this.payingObjects[i]);
            }
        }
        
        // An empty trigger means nobody is at the gate, so it closes and every player flag clears.
        if(this.payingObjects.Count <= 0) {
            CloseGate();
            this.playerPaid = false;
            this.playerPaying = false;
            this.playerDetected = false;
            this.playerPrompted = false;
        }
    }

    IEnumerator EvaluatePayingObjectsRoutine()
    {
        yield return null;

        while (true)
        {
            // This is realtime, so the check keeps its pace when timeScale changes.
            yield return new WaitForSecondsRealtime(2f);
            EvaluatePayingObjects();
            yield return null;
        }

    }

    void RotateBar(Transform targetBar, Vector3 targetRotation, float time, System.Action onStart = null, System.Action onComplete = null)
    {
        // Stopping the previous rotation makes the newest open or close win, instead of two
        // coroutines turning the bar.
        if(gateRoutine != null) StopCoroutine(gateRoutine);
        gateRoutine = StartCoroutine(RotateBarAction(targetBar, targetRotation, time, onComplete));
    }

    IEnumerator RotateBarAction(Transform targetBar, Vector3 targetRotation, float time, System.Action onStart = null, System.Action onComplete = null)
    {
        float currentTime = 0f;
        float timeRatio = 0f;

        // The rotation starts from wherever the bar is, so an interrupted move carries on from its
        // current angle.
        Quaternion initRot = targetBar.transform.localRotation;

        if(onStart != null) onStart();

        while (currentTime < time)
        {
            currentTime += Time.deltaTime;
            // Quaternion.Lerp clamps the ratio at 1, so the final frame reaches the target even
            // when currentTime overshoots. With time 1 and 0.3-second frames the ratios are 0.3,
            // 0.6, 0.9, then 1.2 clamped to 1.
            timeRatio = currentTime / time;

            Bar.transform.localRotation = Quaternion.Lerp(initRot, Quaternion.Euler(targetRotation), timeRatio);

            yield return null;
        }

        if(onComplete != null) onComplete();
        yield return null;
        
    }

    void OnTollPaid(GameplayEvent.TollPaid eve)
    {
        // TollPaid is raised globally, and only the gate whose id matches opens.
        if(eve.TollGateId == tollGateId) {
           StartCoroutine(ServeCarPlayer());
        }
    }

    void OnOpenTollGate(GameplayEvent.OpenTollGate eve)
    {
        // This opens the bar with no payment step, filtered by the same gate id.
        if(eve.TollGateId == tollGateId) {
            StartCoroutine(ServeCarPlayer());
        }
    }

    void RemoveTapdaqDelegates()
    {
        TapdaqController.AdAvailable -= LoadAdSuccess;
        TapdaqController.AdNotAvailable -= LoadAdFailed;
        TapdaqController.AdDidDisplay -= CloseAdLoader;
        TapdaqController.OnRewarded -= OnVideoRewarded;
        // Because this handler is also subscribed to OnError, an ad error unsubscribes every
        // handler, itself included.
        TapdaqController.OnError -= RemoveTapdaqDelegates;
    }

    public void WatchRewardedAd()
    {
        playerPrompted = false;
        // The flags are set as in BtnSubmitOnClick so the tap button stays blocked while the ad
        // runs.
        playerPaying = true;
        if(GameController.Instance.gameMode == GameMode.CAREER_MODE) {
            // Removing before adding keeps exactly one subscription per handler when Retry calls
            // this again.
            TapdaqController.AdAvailable -= LoadAdSuccess;
            TapdaqController.AdAvailable += LoadAdSuccess;

            TapdaqController.AdNotAvailable -= LoadAdFailed;
            TapdaqController.AdNotAvailable += LoadAdFailed;

            TapdaqController.AdDidDisplay -= CloseAdLoader;
            TapdaqController.AdDidDisplay += CloseAdLoader;

            TapdaqController.OnRewarded -= OnVideoRewarded;
            TapdaqController.OnRewarded += OnVideoRewarded;

            TapdaqController.OnError -= RemoveTapdaqDelegates;
            TapdaqController.OnError += RemoveTapdaqDelegates;

            // A ready video plays at once; otherwise it is loaded and LoadAdSuccess shows it when
            // AdAvailable fires.
            if(TapdaqController.IsRewardedVideoReady()) {
                TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeRewardedVideo);
            } else {
                // The loading overlay's cancel action drops the ad handlers and offers the payment again.
                EventManager.TriggerEvent(new UIEvent.ShowLoading("Loading ad", LoadingMode.Ad, true, CancelRewardedAd));
                TapdaqController.LoadAd(Tapdaq.TDAdType.TDAdTypeRewardedVideo);
            }
        } else if(GameController.Instance.gameMode == GameMode.FREE_MODE) {
            // Free and multiplayer modes skip the ad and pay the fixed amount.
            EventManager.TriggerEvent(new GameplayEvent.TollPaid(TollGate.OFFLINE_PAYMENT, tollGateId, playerId));
        } else if(GameController.Instance.gameMode == GameMode.MULTIPLAYER_MODE) {
            EventManager.TriggerEvent(new GameplayEvent.TollPaid(TollGate.OFFLINE_PAYMENT, tollGateId, playerId));
        }
    }

    void LoadAdSuccess(Tapdaq.TDAdEvent e)
    {
        TapdaqController.AdAvailable -= LoadAdSuccess;
        // Unsubscribing first means a later AdAvailable event doesn't show another ad. The ad is
        // shown only if this gate object is still active.
        if(this.gameObject.activeSelf) TapdaqController.ShowAd(e.GetTypeOfEvent());
    }

    void LoadAdFailed(Tapdaq.TDAdEvent e)
    {
        if(e.IsRewardedVideoEvent()) {
            // With the fallback on, a ready interstitial is shown. Otherwise one is loaded, and
            // AdNotAvailable stays subscribed so an interstitial failure returns here and ends in
            // the retry dialog.
            if(GameController.Instance.database.adSetting.enableRvToInterFallback) {
                if(TapdaqController.IsInterstitialReady()) {
                    TapdaqController.AdNotAvailable -= LoadAdFailed;
                    TapdaqController.ShowAd(Tapdaq.TDAdType.TDAdTypeInterstitial);
                } else {
                    TapdaqController.LoadAd(Tapdaq.TDAdType.TDAdTypeInterstitial);
                }
            } else {
                RemoveTapdaqDelegates();
                EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
                PopRetryDialog();
            }
        } else if(e.IsInterstitialEvent()) {
            RemoveTapdaqDelegates();
            EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
            PopRetryDialog();
        }
    }

    void PopRetryDialog()
    {
        // Retry restarts WatchRewardedAd; Close goes to CancelRewardedAd.
        EventManager.TriggerEvent(new UIEvent.ShowPopup(new PopupParam() {
            mode = PopupMode.Error, 
            title = "Error", 
            message = "Can't load ad",
            actions = new List<PopupAction>() {new PopupAction("Retry", WatchRewardedAd), new PopupAction("Close", CancelRewardedAd)}
        }));
    }

    private void CancelRewardedAd()
    {
        RemoveTapdaqDelegates();
        // Cancelling releases the payment lock and offers the notification again if the player is
        // still waiting unpaid.
        playerPaying = false;
        if(playerDetected && !playerPaid) ShowPayNotification();
    }

    void CloseAdLoader(Tapdaq.TDAdEvent e)
    {
        TapdaqController.AdDidDisplay -= CloseAdLoader;
        // Once the ad is on screen, the loading overlay is hidden.
        EventManager.TriggerEvent(new UIEvent.ShowLoading(false));
    }

    void OnVideoRewarded()
    {
        TapdaqController.OnRewarded -= OnVideoRewarded;
        RemoveTapdaqDelegates();
        // The reward sends TollPaid with amount 0, and OnTollPaid opens the bar just as for a paid
        // fee.
        EventManager.TriggerEvent(new GameplayEvent.TollPaid(0, tollGateId, this.playerId));
    }

}
