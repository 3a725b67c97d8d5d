/*
 * Decides when rain starts, how strong it gets and when it stops, by writing BUSSIDRain.state
 * against the day-night clock. Init either schedules a first rain at a random offset from now or
 * restores saved rain data and resumes the matching step. WaitToRain and WaitToChange poll the
 * clock each frame, then call the stored method only while isGenerating is true. Generate picks a
 * duration and target state, then jumps straight there or ramps up through ChangeGradually. Both
 * paths end in ChangeInstant, which schedules StopRain, and StopRain schedules the next Generate.
 * All times are points on the clock, wrapped once past dayCycleLength.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BusSimulator.Modules;

public class RainGenerator : MonoBehaviour
{
    [Header("First Occurance")]
    public float firstRandomTimeMin;
    public float firstRandomTimeMax;
    [Header("General")]
    public float durationMin;
    public float durationMax;
    public float randomTimeMin;
    public float randomTimeMax;
    public bool isGenerating;

    float rainLength;

    BUSSIDRain rainManager;
    
    bool instantChange;
    int targetStateIndex;

    public float timeToRain { get; set; }
    public float timeToChange { get; set; }
    public float rainDuration { get; set; }

    /// <summary>
    /// These getters report the current rain fields, falling back to Stop, false or the database's
    /// empty value when a reference is missing.
    /// </summary>
    public BUSSIDRain.State TargetState
    {
        get
        {
            return (BUSSIDRain.State)targetStateIndex;
        }
    }

    public BUSSIDRain.State CurrentState
    {
        get
        {
            if(rainManager != null)
            {
                return rainManager.state;
            }

            return BUSSIDRain.State.Stop;
        }
    }

    public bool isStorm
    {
        get
        {
            if(rainManager != null)
            {
                return rainManager.rainHeavy.withStorm;
            }

            return false;
        }
    }

    public float LightningTime
    {
        get
        {
            if(todParent != null)
            {
                return todParent.lightningManager.timeToSpawnLightning;
            }

            return JsonDatabase.GameplayData.EMPTY_FLOAT;
        }
    }

    DayNightController todParent { get; set; }

    bool isContinue;

    JsonDatabase.RainData _rainData;

    public JsonDatabase.RainData RainData
    {
        get { return _rainData; }
        set { _rainData = value; }
    }

    void Start()
    {
        Init();
    }
    
    public void Init()
    {
        rainManager = GetComponent<BUSSIDRain>();
        todParent = transform.parent.GetComponent<DayNightController>();

        _rainData = GameController.Instance.gameMode.LastRainData;

        // A finished game mode or missing saved data starts fresh; otherwise the saved state is
        // resumed.
        if (GameController.Instance.gameMode.IsFinished() || _rainData == null)
        {
            timeToRain = RandomFromDistribution.RandomRangeNormalDistribution(firstRandomTimeMin, firstRandomTimeMax);
            timeToRain += todParent.currentCycleTime;

            if (timeToRain > todParent.dayCycleLength)
            {
                timeToRain -= todParent.dayCycleLength;
            }

            _methodToCall = Generate;
            
            StartCoroutine(WaitToRain(_methodToCall));

            Debug.Log("time to rain : " + timeToRain);
        }
        else
        {
            if(_rainData.currentState == BUSSIDRain.State.Stop)
            {
                timeToRain = _rainData.timeToRain;
                _methodToCall = Generate;

                StartCoroutine(WaitToRain(_methodToCall));

                Debug.Log("time to rain from continue: " + timeToRain);
            }
            else
            {
                rainManager.state = _rainData.currentState;

                targetStateIndex = (int)_rainData.targetState;
                timeToChange = _rainData.timeToChange;
                rainDuration = _rainData.rainDuration;

                // isContinue makes the next lightning Play keep this saved spawn time; that Play
                // comes from the rain state's Enter once Update applies the restored state.
                if (todParent != null)
                {
                    todParent.lightningManager.isContinue = true;
                    todParent.lightningManager.timeToSpawnLightning = _rainData.timeToLightning;
                }

                if (rainManager.state == BUSSIDRain.State.RainHeavy)
                {
                    // A restored heavy rain is forced to a storm, and the flag stops Enter from
                    // re-rolling it.
                    rainManager.rainHeavy.isContinue = true;
                    rainManager.rainHeavy.withStorm = true;
                }

                // Being at the target already means the ramp finished, so only the stop time is
                // left to wait for; otherwise the ramp resumes from the current state with the
                // saved change time.
                if ((int)rainManager.state == targetStateIndex)
                {
                    _methodToCall = StopRain;
                    StartCoroutine(WaitToChange(_methodToCall));
                }
                else
                {
                    isContinue = true;
                    StartCoroutine(ChangeGradually((int)rainManager.state, targetStateIndex));
                }
            }           
        }
    }
    
    dynamicMethod _methodToCall;
    delegate void dynamicMethod();

    IEnumerator WaitToRain(dynamicMethod method)
    {
        // The one-unit tolerance covers frame-sized clock steps. Only the distance is checked, so a
        // rain time wrapped past midnight is still waited for.
        while(Mathf.Abs(todParent.currentCycleTime - timeToRain) > 1.0f)
        {
            yield return null;
        }

        if (method != null)
        {
            if (isGenerating)
            {
                method();
            }
            else
                yield break;
        }
    }

    IEnumerator WaitToChange(dynamicMethod method)
    {
        while (Mathf.Abs(todParent.currentCycleTime - timeToChange) > 1.0f)
        {
            yield return null;
        }

        if (method != null)
        {
            if (isGenerating)
            {
                method();
            }
            else
                yield break;
        }
    }

    void Generate()
    {
        System.Random instantChangeRandom = new System.Random();
        
        rainDuration = RandomFromDistribution.RandomRangeNormalDistribution(durationMin, durationMax);
        // The arguments 1 and 3 (four enum names minus one) keep the target away from Stop.
        targetStateIndex = RandomFromDistribution.BUSSIDRandomIndex(1, Enum.GetNames(typeof(BUSSIDRain.State)).Length - 1);
        instantChange = instantChangeRandom.NextDouble() > 0.5;

        if (instantChange)
        {
            Debug.Log("instant change");
            ChangeInstant(targetStateIndex);
        }
        else
        {
            Debug.Log("NOT instant change!");
            StartCoroutine(ChangeGradually(1, targetStateIndex));
        }
    }

    void ChangeInstant(int targetIndex)
    {
        // The stop time is now plus the remaining duration, wrapped once: with a cycle of 24, time
        // 20 and duration 6 give 2.
        timeToChange = todParent.currentCycleTime + rainDuration;

        if (timeToChange > todParent.dayCycleLength)
        {
            timeToChange -= todParent.dayCycleLength;
        }

        Debug.Log("duration :" + rainDuration + ", stateindex :" + targetIndex + ", instantChange :" + instantChange + ", timetostop :" + timeToChange);
        rainManager.state = (BUSSIDRain.State)targetIndex;
        _methodToCall = StopRain;
        StartCoroutine(WaitToChange(_methodToCall));
    }

    float changeGraduallyFactor = 0.2f;

    IEnumerator ChangeGradually(int startIndex, int targetIndex)
    {
        // Steps up one state at a time, and each step before the target takes a fifth of what
        // remains: going from state 1 to 3 with duration 100 waits 20 at light and 16 at medium,
        // then ChangeInstant uses the remaining 64.
        for (int i = startIndex; i <= targetIndex; i++)
        {
            if (i == targetIndex)
            {
                ChangeInstant(i);
                break;
            }

            // On resume, the first step keeps the saved timeToChange and duration instead of
            // taking another fifth.
            if (!isContinue)
            {
                float wait = 0.2f * rainDuration;
                rainDuration -= wait;

                timeToChange = todParent.currentCycleTime + wait;

                if (timeToChange > todParent.dayCycleLength)
                {
                    timeToChange -= todParent.dayCycleLength;
                }
            }
            else
                isContinue = false;

            Debug.Log("duration :" + rainDuration + ", stateindex :" + targetIndex + ", instantChange :" + instantChange + ", time to change :" + timeToChange);

            rainManager.state = (BUSSIDRain.State)i;

            // Uses the same one-unit clock tolerance as the other waits before moving to the next
            // state.
            yield return new WaitUntil(() => Mathf.Abs(todParent.currentCycleTime - timeToChange) <= 1.0f);
        }
    }

    void StopRain()
    {
        // The rain manager applies this on its next Update, exiting the rain state and entering
        // RainStop.
        rainManager.state = BUSSIDRain.State.Stop;

        // The dry gap before the next rain is drawn from randomTimeMin and randomTimeMax, then
        // added to the current cycle time.
        float timestamp = RandomFromDistribution.RandomRangeNormalDistribution(randomTimeMin, randomTimeMax);
        timeToRain = todParent.currentCycleTime + timestamp;

        if(timeToRain > todParent.dayCycleLength)
        {
            timeToRain -= todParent.dayCycleLength;
        }

        Debug.Log("time to rain :" + timeToRain);
        _methodToCall = Generate;
        StartCoroutine(WaitToRain(_methodToCall));
    }
}
