using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game layer over an iTS traffic car: it notices player buses ahead on its lane, moves the car
/// aside by a lateral offset when honked, and brakes on demand.
/// </summary>
public class BUSSIDTrafficAI : MonoBehaviour
{
    /// <summary>
    /// Player buses found ahead on this car's lane, nearest first. They stay listed until
    /// ClearPlayersFound.
    /// </summary>
    public List<Transform> Players = new List<Transform>();

    public float detectDistance = 50f;
    public float detectInterval = 0.5f;
    public float brakeDeceleration = 10f;
    public float brakeTime = 1f;

    TSSimpleCar _car;
    TSNavigation _navigation;
    float _offset;
    float _nextDetect;
    float _brakeUntil = -1f;
    Coroutine _offsetRoutine;

    void Start()
    {
        _car = GetComponent<TSSimpleCar>();
        _navigation = GetComponent<TSNavigation>();
    }

    void Update()
    {
        if (Time.time >= _nextDetect)
        {
            _nextDetect = Time.time + detectInterval;
            DetectPlayers();
        }

        if (Time.time < _brakeUntil && _car != null)
        {
            _car.currentSpeed = Mathf.MoveTowards(_car.currentSpeed, 0f, brakeDeceleration * Time.deltaTime);
        }
    }

    void DetectPlayers()
    {
        if (_navigation == null)
        {
            return;
        }
        foreach (BUSSIDPlayerFinder finder in FindObjectsOfType<BUSSIDPlayerFinder>())
        {
            Transform player = finder.transform;
            Vector3 toPlayer = player.position - transform.position;
            if (finder.laneFound == _navigation.currentLane && !Players.Contains(player)
                && toPlayer.magnitude <= detectDistance && Vector3.Dot(toPlayer, transform.forward) > 0f)
            {
                Players.Add(player);
            }
        }
        Players.Sort((a, b) => (a.position - transform.position).sqrMagnitude.CompareTo((b.position - transform.position).sqrMagnitude));
    }

    public void ClearPlayersFound()
    {
        Players.Clear();
    }

    /// <summary>
    /// Slides the car sideways to offset meters from its lane over time seconds, then calls done.
    /// A new call replaces one still running, whose done is then never called.
    /// </summary>
    public void SetOffset(float offset, float time, Action done)
    {
        if (_offsetRoutine != null)
        {
            StopCoroutine(_offsetRoutine);
        }
        _offsetRoutine = StartCoroutine(MoveOffset(offset, time, done));
    }

    IEnumerator MoveOffset(float offset, float time, Action done)
    {
        float start = _offset;
        float elapsed = 0f;
        while (_offset != offset)
        {
            elapsed += Time.deltaTime;
            float next = time > 0f ? Mathf.Lerp(start, offset, elapsed / time) : offset;
            transform.position += transform.right * (next - _offset);
            _offset = next;
            yield return null;
        }
        _offsetRoutine = null;
        if (done != null)
        {
            done();
        }
    }

    /// <summary>
    /// Slows the car toward a stop for brakeTime seconds.
    /// </summary>
    public void ForceBrake()
    {
        _brakeUntil = Time.time + brakeTime;
    }
}
