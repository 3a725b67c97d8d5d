/*
 * Drives a stamina recharge display from wall-clock time. StartUpdateStamina records the request
 * and the start time and sets the tokens. After that, each Update derives the stamina from elapsed
 * seconds and shows a mm:ss countdown in NextTimeText, either to full recharge or to the next
 * token. It also recolors the token images and reports the derived stamina to the request's
 * OnUpdate. StopUpdateStamina halts this per-frame work until StartUpdateStamina is called again,
 * which restarts the clock.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TTCountdown : MonoBehaviour
{
    #region Private Variables
    private bool _IsUpdating;
    private TimeSpan _ElapsedTime;
    private DateTime startTime;
    private int _RechargeRate;
    private int _MaxStamina;
    private int _InitialStamina;
    private int _InitialSecondsToRecharge;
    private int _CurrentStamina;
    private float _EmptyStaminaSlots;
    private float _IdealFullRechargeSecs;
    private float _NextFullRechargeSecs;
    private int _SecondDisplay;
    private int _MinuteDisplay;
    private int _TargetTime;
    private double _ElapsedSecs;
    private StartCountdownRequest _CurrentRequest;
    #endregion


    [SerializeField]  private Text NextTimeText;
    [SerializeField]  private Image[] CurrentValueTokens;
    public TimeDisplay TimeDisplaySetting;

    public int CurrentStamina { get => _CurrentStamina; }

    void Start() {

    }

    void Update()
    {
        UpdateCountdown();
    }


    #region Private Methods



    void UpdateCountdown()
    {

        if (_IsUpdating) {
            _ElapsedTime = DateTime.Now.Subtract(startTime);
            // The cast to int drops fractions, so everything below moves in whole seconds.
            _ElapsedSecs = (int)_ElapsedTime.TotalSeconds;
            // Seconds left until full recharge; this goes below zero once the full time has
            // passed.
            _TargetTime  = (int)(_NextFullRechargeSecs - _ElapsedSecs);


            if (TimeDisplaySetting == TimeDisplay.FULL_RECHARGE) { 
                _SecondDisplay = Mathf.RoundToInt(_TargetTime % 60);
                _MinuteDisplay = (Mathf.RoundToInt(_TargetTime - _SecondDisplay)) / 60;
            }
            else if (TimeDisplaySetting == TimeDisplay.NEXT_RECHARGE)
            {
                // The remainder by the recharge rate gives the seconds to the next token. Example:
                // with rate 60 and 140 seconds left this gives 20, shown as 00:20, where
                // FULL_RECHARGE shows 02:20.
                _SecondDisplay = Mathf.RoundToInt((_TargetTime % _RechargeRate) % 60);
                _MinuteDisplay = (Mathf.RoundToInt((_TargetTime % _RechargeRate) - _SecondDisplay)) / 60;
            }


            // Stamina already held at the start, in seconds: full tokens times the rate, plus the
            // part of the current token already charged. Example: rate 60, max 5, stamina 2 and 20
            // seconds to recharge give 160 of 300 seconds, which is stamina 2. After 20 seconds,
            // 180/300 gives 3; after 140 seconds it reaches 5.
            int cachedInitialStaminaInSecs     = (_InitialStamina * _RechargeRate) + (_RechargeRate - _InitialSecondsToRecharge);
            float multiplier = (float)(cachedInitialStaminaInSecs + _ElapsedSecs) / _IdealFullRechargeSecs;

            int calculatedStamina = (int)(_MaxStamina * multiplier);

            // Once the derived stamina reaches the maximum, the clock shows 00:00.
            if (calculatedStamina >= _MaxStamina)
            {
                SetStaminaCountdown(0, 0);
            }
            else if (_TargetTime >= 0) {
                SetStaminaCountdown(_MinuteDisplay, _SecondDisplay);
            }
                


            // The multiplier passes 1 after the full time, so stamina is capped at _MaxStamina
            // here. OnUpdate below still receives the uncapped calculatedStamina.
            if (multiplier <= 1)
            {
                _CurrentStamina = calculatedStamina;
                FillStamina(calculatedStamina);
                _EmptyStaminaSlots = _MaxStamina - _CurrentStamina;
            }
            else {
                _CurrentStamina = _MaxStamina;
                FillStamina(_MaxStamina);
            }

            if (_CurrentRequest != null) { 
                _CurrentRequest.OnUpdate(calculatedStamina);
            }
        }
    }
    #endregion

    #region Public Methods

    public void SetStaminaCountdown(int minute, int second)
    {
        // Negative values become 0 and single digits get a leading zero, so -5 minutes and 7
        // seconds show as 00:07.
        int minuteVal     = Mathf.Clamp(minute, 0, minute);
        int secondVal     = Mathf.Clamp(second, 0, second);

        string minuteText = minute < 10 ?  "0"+minuteVal.ToString() : minuteVal.ToString();
        string secondText = second < 10 ? "0"+secondVal.ToString() : secondVal.ToString(); 

        if (NextTimeText != null) {
            NextTimeText.text = minuteText + ":" + secondText;
        }
    }

    /// <summary>
    /// _NextFullRechargeSecs is the time left on the current token plus a full rate for each other
    /// empty slot. Example: 3 empty slots, rate 60 and 20 seconds left give 2*60+20 = 140. With one
    /// empty slot or none, it is just the request's seconds.
    /// </summary>
    public void StartUpdateStamina(StartCountdownRequest request)
    {
        _CurrentRequest = request;
        startTime = DateTime.Now;

        _RechargeRate = request.StaminaRechargeRate;
        _InitialSecondsToRecharge = request.SecondsToRecharge;
        _MaxStamina = request.MaxStamina;
        _InitialStamina = request.Stamina;

        _CurrentStamina = _InitialStamina;

        _EmptyStaminaSlots = _MaxStamina - _InitialStamina;
        _IdealFullRechargeSecs = _MaxStamina * _RechargeRate;
        _NextFullRechargeSecs = 0;

        if (_EmptyStaminaSlots > 1)
        {
            _NextFullRechargeSecs = ((_EmptyStaminaSlots-1) * _RechargeRate) + (request.SecondsToRecharge);
        }
        else {
            _NextFullRechargeSecs = request.SecondsToRecharge;
        }
        _IsUpdating = true;
        FillStamina(_InitialStamina);
    }

    public void StopUpdateStamina() {
        _IsUpdating = false;
    }
    /// <summary>
    /// The first `stamina` tokens are drawn opaque and the rest at alpha 90. A value above the
    /// token count fills all of them.
    /// </summary>
    public void FillStamina(int stamina)
    {
        _CurrentStamina = stamina;
        for (int i = 0; i < CurrentValueTokens.Length; i++)
        {
            if (i < stamina)
            {
                CurrentValueTokens[i].color = new Color32(0, 255, 255, 255);
            }
            else
            {
                CurrentValueTokens[i].color = new Color32(0, 255, 255, 90);
            }
        }
    }
    #endregion

    public enum TimeDisplay { FULL_RECHARGE, NEXT_RECHARGE };
    /// <summary>
    /// StaminaRechargeRate is the number of seconds per stamina point, and SecondsToRecharge is the
    /// time left on the point now charging; StartUpdateStamina and UpdateCountdown both use them
    /// this way.
    /// </summary>
    public class StartCountdownRequest {
        public int StaminaRechargeRate;
        public int MaxStamina;
        public int Stamina;
        public int SecondsToRecharge;
        public Action<int> OnUpdate;
    }
}

public class TimeTokenIds
{
    public const string STAMINA = "Stamina";
    public const string STAMINA_BONUS = "StaminaBonus";
}
