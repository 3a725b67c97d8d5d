/*
 * Finds the cheapest route between named vertices of a weighted directed graph using Dijkstra's
 * algorithm. add_vertex stores each vertex with its outgoing edge weights. Each call to
 * shortest_path overwrites the Distance and DistanceResult properties, so read them after the call
 * they belong to.
 */
using System.Collections.Generic;
using BusSimulator.Core;
namespace Dijkstras
{
    public class Graph
    {
        int _shortestDistance;
        public int Distance { get { return _shortestDistance; } }

        /// <summary>
        /// Maps each vertex to its outgoing edges and their weights. Every edge target must also be
        /// a vertex, because the search indexes distances by it.
        /// </summary>
        Dictionary<string, Dictionary<string, int>> vertices = new Dictionary<string, Dictionary<string, int>>();
        public Dictionary<string, Dictionary<string, int>> Vertices { get { return vertices; } }

        Dictionary<string, int> _distanceResult = new Dictionary<string, int>();
        public Dictionary<string, int> DistanceResult { get { return _distanceResult; } }
        public void add_vertex(string name, Dictionary<string, int> edges)
        {
            vertices[name] = edges;
        }

        /// <summary>
        /// Returns the path reversed, with finish first and start last. Example: with edges A to B
        /// weight 4, A to C weight 1 and C to B weight 2, a search from A to B pops A, then C
        /// (lowering B to 3), then B, giving [B, C, A] with Distance 3. An unreachable finish
        /// leaves only [start], and a start equal to finish also gives [start] with Distance 0.
        /// </summary>
        public List<string> shortest_path(string start, string finish)
        {
            _shortestDistance = 0;
            _distanceResult.Clear();
            var previous = new Dictionary<string, string>();
            var distances = new Dictionary<string, int>();
            var nodes = new List<string>();

            List<string> path = new List<string>();

            foreach (var vertex in vertices)
            {
                if (vertex.Key == start)
                {
                    distances[vertex.Key] = 0;
                }
                else
                {
                    distances[vertex.Key] = int.MaxValue;
                }

                nodes.Add(vertex.Key);
            }

            while (nodes.Count != 0)
            {
                // Re-sorting the whole list each round acts as the priority queue, so the first
                // entry is always the closest unvisited vertex.
                nodes.Sort(delegate (string x, string y) {
                    return distances[x] - distances[y];
                });
                var smallest = nodes[0];
                nodes.Remove(smallest);

                if (smallest == finish)
                {
                    path = new List<string>();


                    while (previous.ContainsKey(smallest))
                    {
                        // Set only on the first step, which is the finish vertex, so Distance
                        // holds the finish vertex's total.
                        if (_shortestDistance == 0)
                        {
                            _shortestDistance = distances[smallest];
                        }
                        path.Add(smallest);
                        smallest = previous[smallest];
                    }

                    break;
                }

                // Once the closest remaining vertex is unreachable, every other remaining vertex
                // is too, so the search stops.
                if (distances[smallest] == int.MaxValue)
                {
                    break;
                }

                foreach (var neighbor in vertices[smallest])
                {
                    int upd = distances[smallest] + neighbor.Value;
                    if(upd < distances[neighbor.Key])
                    {
                        distances[neighbor.Key] = upd;
                        previous[neighbor.Key] = smallest;
                    }
                }
            }

            path.Add(start);
            // DistanceResult now holds the distances found so far. Vertices that were never
            // reached keep int.MaxValue.
            _distanceResult = distances;
            return path;
        }
    }
}
