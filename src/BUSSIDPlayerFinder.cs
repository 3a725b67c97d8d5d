using System;
using UnityEngine;

/// <summary>
/// Locates the player's bus on the iTS road graph: the nearest lane or connector point to the
/// bus. Traffic, signs and route code read the result, and onPointChanged fires whenever it moves
/// to another point.
/// </summary>
public class BUSSIDPlayerFinder : MonoBehaviour
{
    /// <summary>
    /// (lane, connector, pointIndex); connector is -1 while the bus is on plain lane points.
    /// </summary>
    public event Action<int, int, int> onPointChanged;

    public TSMainManager manager;
    /// <summary>
    /// Points farther than this from the bus are never picked.
    /// </summary>
    public float maxDistance = 30f;

    [HideInInspector] public TSPoints currentPoint;
    [HideInInspector] public int laneFound = -1;
    [HideInInspector] public int connectorFound = -1;
    [HideInInspector] public int pointFound = -1;

    void Update()
    {
        if (manager == null)
        {
            manager = FindObjectOfType<TSMainManager>();
            if (manager == null)
            {
                return;
            }
        }

        Vector3 position = transform.position;
        float nearest = maxDistance * maxDistance;
        TSPoints found = null;
        int lane = -1, connector = -1, index = -1;

        for (int l = 0; l < manager.lanes.Length; l++)
        {
            var points = manager.lanes[l].points;
            for (int p = 0; p < points.Length; p++)
            {
                float distance = (points[p].point - position).sqrMagnitude;
                if (distance < nearest)
                {
                    nearest = distance;
                    found = points[p];
                    lane = l; connector = -1; index = p;
                }
            }

            var connectors = manager.lanes[l].connectors;
            for (int c = 0; c < connectors.Length; c++)
            {
                var connectorPoints = connectors[c].points;
                for (int p = 0; p < connectorPoints.Length; p++)
                {
                    float distance = (connectorPoints[p].point - position).sqrMagnitude;
                    if (distance < nearest)
                    {
                        nearest = distance;
                        found = connectorPoints[p];
                        lane = l; connector = c; index = p;
                    }
                }
            }
        }

        // Off the road the last point found is kept.
        if (found != null && found != currentPoint)
        {
            currentPoint = found;
            laneFound = lane;
            connectorFound = connector;
            pointFound = index;
            if (onPointChanged != null)
            {
                onPointChanged(laneFound, connectorFound, pointFound);
            }
        }
    }
}
