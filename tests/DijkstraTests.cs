using System.Collections.Generic;
using Xunit;

public class DijkstraTests
{
    /// <summary>
    /// Built as Database.SetWorldMap builds it (each city with its neighbours' road distances) and
    /// asked as MapMenu.DrawRoute asks (destination first), the path runs from source to destination.
    /// </summary>
    [Fact]
    public void ShortestPathRunsFromSourceToDestinationOverTheShorterRoads()
    {
        var map = new Dijkstras.Graph();
        map.add_vertex("jakarta", new Dictionary<string, int> { { "bandung", 150 }, { "cirebon", 220 } });
        map.add_vertex("bandung", new Dictionary<string, int> { { "jakarta", 150 }, { "cirebon", 130 }, { "semarang", 400 } });
        map.add_vertex("cirebon", new Dictionary<string, int> { { "jakarta", 220 }, { "bandung", 130 }, { "semarang", 240 } });
        map.add_vertex("semarang", new Dictionary<string, int> { { "bandung", 400 }, { "cirebon", 240 } });

        List<string> path = map.shortest_path("semarang", "jakarta");

        Assert.Equal(new[] { "jakarta", "cirebon", "semarang" }, path);
        Assert.Equal(460, map.Distance);
        Assert.Equal(0, map.DistanceResult["semarang"]);
        Assert.Equal(370, map.DistanceResult["bandung"]);
    }
}
