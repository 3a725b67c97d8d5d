// Stand-in for iTS traffic's TSMainManager: holds the road graph (lanes, their points and connectors); no traffic simulation.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TSMainManager : MonoBehaviour
{
    public TSLaneInfo[] lanes = new TSLaneInfo[0];
}

/// <summary>A lane: its points in driving order and the connectors that leave it.</summary>
[Serializable]
public class TSLaneInfo
{
    public TSPoints[] points = new TSPoints[0];
    public TSLaneConnector[] connectors = new TSLaneConnector[0];
}

/// <summary>A connector joining previousLane to nextLane through its own points.</summary>
[Serializable]
public class TSLaneConnector
{
    public TSPoints[] points = new TSPoints[0];
    public int previousLane;
    public int nextLane;
}

/// <summary>A point of a lane or connector; carwhoReserved is the car that has claimed it.</summary>
[Serializable]
public class TSPoints
{
    public Vector3 point;
    public TSTrafficAI carwhoReserved;
    public List<TSConnectorOtherPoints> nearbyPoints = new List<TSConnectorOtherPoints>();
}

/// <summary>Names a point elsewhere in the graph: lane, connector (-1 for a lane point) and point index.</summary>
[Serializable]
public class TSConnectorOtherPoints
{
    public int lane;
    public int connector = -1;
    public int pointIndex;
}
