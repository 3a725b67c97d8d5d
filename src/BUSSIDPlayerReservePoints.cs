using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reserves the iTS points under and ahead of the player's bus, as a traffic car reserves its
/// path, so traffic treats the bus as a car on the road. A reservation is released when the bus
/// moves on.
/// </summary>
[RequireComponent(typeof(BUSSIDPlayerFinder))]
public class BUSSIDPlayerReservePoints : MonoBehaviour
{
    /// <summary>
    /// Points reserved beyond the current one, on the same lane or connector.
    /// </summary>
    public int pointsAhead = 3;

    BUSSIDPlayerFinder _finder;
    TSTrafficAI _reserver;
    readonly List<TSPoints> _reserved = new List<TSPoints>();

    void OnEnable()
    {
        _finder = GetComponent<BUSSIDPlayerFinder>();
        // The reservation is held in the bus's name, through a traffic AI that never drives.
        _reserver = GetComponent<TSTrafficAI>();
        if (_reserver == null)
        {
            _reserver = gameObject.AddComponent<TSTrafficAI>();
            _reserver.enabled = false;
        }
        _finder.onPointChanged += OnPointChanged;
    }

    void OnDisable()
    {
        _finder.onPointChanged -= OnPointChanged;
        Release();
    }

    void OnPointChanged(int lane, int connector, int pointIndex)
    {
        Release();
        var points = connector == -1
            ? _finder.manager.lanes[lane].points
            : _finder.manager.lanes[lane].connectors[connector].points;
        for (int i = pointIndex; i < points.Length && i <= pointIndex + pointsAhead; i++)
        {
            // A point already held by a traffic car stays with that car.
            if (points[i].carwhoReserved == null)
            {
                points[i].carwhoReserved = _reserver;
                _reserved.Add(points[i]);
            }
        }
    }

    void Release()
    {
        foreach (TSPoints point in _reserved)
        {
            if (point.carwhoReserved == _reserver)
            {
                point.carwhoReserved = null;
            }
        }
        _reserved.Clear();
    }
}
