/*
 * Schedules and plays lightning strikes on the day-night clock for whichever level a rain state
 * picks. Play(levelId) looks the level up in a static table filled from the inspector array, then
 * picks a spawn time and a strike count. It then starts DoLightning, which polls the clock every
 * frame and, at the spawn time, pulses ambientFlash and plays a random clip for each strike in the
 * group before scheduling the next group. Stop ends the loop and clears the level, and isContinue
 * lets a saved spawn time be used once in place of a new random one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BUSSIDLightning : MonoBehaviour
{
    public Lightning[] level;
    public float interludeMin;
    public float interludeMax;
    [HideInInspector]
    public float ambientFlash;

    private AudioSource source;
    private DayNightController tod;
    private Coroutine lightningCoroutine;
    
    /// <summary>
    /// Static, so every instance shares it; Awake clears and refills it, so the last instance to
    /// wake owns the table. Dictionary.Add throws on a duplicate id.
    /// </summary>
    private static Dictionary<string, Lightning> levelLookup = new Dictionary<string, Lightning>();

    private Lightning target;

    /// <summary>
    /// Strikes left in the current group; GetSpawnTime sets it and DoLightning counts it down.
    /// </summary>
    private int maxStrike = 1;
    private bool _isContinue;

    public float timeToSpawnLightning { get; set; }
    public bool isContinue { get { return _isContinue; } set { _isContinue = value; } }

    private void Awake()
    {
        ambientFlash = 0;
        SetDictionary();
    }

    void SetDictionary()
    {
        levelLookup.Clear();
        
        foreach (var item in level)
        {
            levelLookup.Add(item.id, item);
        }
    }

    private void Start()
    {
        source = GetComponent<AudioSource>();
        tod = transform.parent.gameObject.GetComponent<DayNightController>();
    }

    public void Play()
    {
        // This replays the level that Play(levelId) selected; with none selected it starts nothing.
        if (target == null)
            return;

        if(!isContinue)
            GetSpawnTime();
        else
            isContinue = false;

        Debug.Log("time to spawn lightning first: " + timeToSpawnLightning);
        lightningCoroutine = StartCoroutine(DoLightning());
    }

    public void Play(string levelId)
    {
        levelLookup.TryGetValue(levelId, out target);

        Debug.Log("lightning density: " + levelId);

        // A missing id leaves target null and a disabled level is skipped; in both cases no
        // coroutine starts.
        if (target != null && target.enabled)
        {
            // With isContinue set, the value already written into timeToSpawnLightning is kept and
            // the flag is consumed, so only the first Play after a restore skips the random draw.
            if (!isContinue)
                GetSpawnTime();
            else
                isContinue = false;

            Debug.Log("time to spawn lightning first: " + timeToSpawnLightning);
            lightningCoroutine = StartCoroutine(DoLightning());
        }
    }

    public void Stop()
    {
        if (lightningCoroutine != null)
            StopCoroutine(lightningCoroutine);

        target = null;
    }

    void GetSpawnTime()
    {
        // The offset is added to the current cycle time and wrapped once: with a cycle length of
        // 24, time 23 and offset 5 give 28, stored as 4.
        timeToSpawnLightning = tod.currentCycleTime + RandomFromDistribution.RandomRangeNormalDistribution(target.randomTimeMin, target.randomTimeMax);

        if (timeToSpawnLightning > tod.dayCycleLength)
        {
            timeToSpawnLightning -= tod.dayCycleLength;
        }

        maxStrike = RandomFromDistribution.BUSSIDRandomIndex(1, target.groupMaxOccurance);

        Debug.Log("max lightning strike in a row: " + maxStrike);
    }

    public 
    void DoSound()
    {
        if(source != null)
        {
            // Reads target, so a level must have been selected by Play(levelId) before this runs.
            int index = RandomFromDistribution.BUSSIDRandomIndex(0, target.sounds.Length - 1);

            source.clip = target.sounds[index];
            source.Play();
        }
    }

    IEnumerator DoLightning()
    {
        while (true)
        {
            // Landing within one clock unit of the spawn time counts as a hit, because the clock
            // moves in frame-sized steps.
            if (Mathf.Abs(tod.currentCycleTime - timeToSpawnLightning) <= 1.0f)
            {
                do
                {
                    Color nowAmbient = RenderSettings.ambientLight;

                    // Two flashes, each one frame with ambientFlash at 1 followed by one frame
                    // back at 0.
                    for (int i = 0; i <= 1; i++)
                    {
                        ambientFlash = 1;

                        print(UnityEngine.Random.value);
                        yield return null;

                        ambientFlash = 0;

                        yield return null;
                    }

                    float interlude = RandomFromDistribution.RandomRangeNormalDistribution(interludeMin, interludeMax);

                    // Realtime waits ignore Time.timeScale, so the delay before the sound and the
                    // gap between strikes run at wall-clock speed.
                    yield return new WaitForSecondsRealtime(interlude);

                    DoSound();

                    // With maxStrike 3, the group gives three flash-and-sound strikes separated by
                    // groupTimeInBetween.
                    maxStrike--;

                    if (maxStrike > 0)
                    {
                        yield return new WaitForSecondsRealtime(target.groupTimeInBetween);
                    }
                    else
                    {
                        // Once this group's strikes are used up, this picks a new spawn time and
                        // strike count, and the group ends until that time.
                        GetSpawnTime();
                        break;
                    }
                }
                while (maxStrike > 0);

                Debug.Log("time to spawn lightning next: " + timeToSpawnLightning);
            }

            yield return null;
        } 
    }
}

/// <summary>
/// Inspector settings for one lightning level, looked up by id.
/// </summary>
[System.Serializable]
public class Lightning
{
    public string id;
    public bool enabled;
    public float randomTimeMin;
    public float randomTimeMax;
    public int groupMaxOccurance;
    public float groupTimeInBetween;
    public AudioClip[] sounds;
}
