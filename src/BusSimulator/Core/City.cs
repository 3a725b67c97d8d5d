/*
 * Serializable map data for a city, its neighbouring cities and the tracks that lead to them. The
 * copy constructors copy deeply through neighbors and their tracks, so a copy can be edited
 * without changing its source. neighborLookup is not copied; InitNeighbor must be called on each
 * instance, copies included, before neighbours are looked up by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PlayFab.Json;

namespace BusSimulator.Core
{
    [System.Serializable]
    public class City
    {
        public string id;
        public string name;

        public AreaType areaType;

        public string station;
        public string mapPoint;
        public string mapId;

        public string vehicleGroupId;
        public Neighbor[] neighbors;
        public bool isInBetween;
        public bool hasGate;
        public string licensePlateCode = string.Empty;

        /// <summary>
        /// Keyed by neighbour id and filled only by InitNeighbor. It starts empty on every new
        /// instance, copies included.
        /// </summary>
        public Dictionary<string, Neighbor> neighborLookup = new Dictionary<string, Neighbor>();

        public City()
        {
            this.id = string.Empty;
            this.name = string.Empty;
        }

        /// <summary>
        /// The source's neighbors array must not be null, because its Length is read without a
        /// check. Each neighbour is cloned, not shared.
        /// </summary>
        public City(City city)
        {
            this.hasGate = city.hasGate;
            this.id = city.id;
            this.name = city.name;
            this.areaType = city.areaType;
            this.station = city.station;
            this.mapPoint = city.mapPoint;
            this.mapId = city.mapId;
            licensePlateCode = city.licensePlateCode;
            this.vehicleGroupId = city.vehicleGroupId;
            this.isInBetween = city.isInBetween;

            this.neighbors = new Neighbor[city.neighbors.Length];
            for (int i = 0; i < this.neighbors.Length; i++)
            {
                Neighbor neighbor = new Neighbor(city.neighbors[i]);
                this.neighbors[i] = neighbor;
            }
        }

        public void InitNeighbor()
        {
            // Clearing first makes repeated calls rebuild the lookup rather than fail. Two
            // neighbours with the same id make Dictionary.Add throw, and a null neighbors array
            // throws in the foreach.
            neighborLookup.Clear();
            foreach (var item in neighbors)
            {
                neighborLookup.Add(item.id, item);
            }
        }

        [System.Serializable]
        public class Neighbor
        {
            public string id;
            public int distance;
            public string enterFrom;
            public string mapId;
            public Track[] tracks;

            public Neighbor() { }

            /// <summary>
            /// A source with null tracks leaves this copy's tracks null too, so callers must still
            /// check tracks for null.
            /// </summary>
            public Neighbor(Neighbor neighbor)
            {
                this.id = neighbor.id;
                this.distance = neighbor.distance;
                this.enterFrom = neighbor.enterFrom;
                this.mapId = neighbor.mapId;

                if (neighbor.tracks != null)
                {
                    this.tracks = new Track[neighbor.tracks.Length];
                    for (int i = 0; i < this.tracks.Length; i++)
                    {
                        Track track = new Track(neighbor.tracks[i]);
                        this.tracks[i] = track;
                    }
                }
            }
        }

        [System.Serializable]
        public class Track
        {
            public string name;
            public bool hasGate;
            [Header("This label must not empty to considered as data exist in sign post")]
            public string label = "-";
            public string enterFrom;
            public string mapPoint;
            public string mapId;
            public AreaType areaType;
            public string vehicleGroupId;
            public bool isInBetween;

            public Track() { }

            /// <summary>
            /// Copies every field. All fields are strings, bools or an enum, so no nested data is
            /// shared with the source.
            /// </summary>
            public Track(Track track)
            {
                this.name = track.name;
                this.hasGate = track.hasGate;
                this.label = track.label;
                this.enterFrom = track.enterFrom;
                this.mapPoint = track.mapPoint;
                this.mapId = track.mapId;
                this.areaType = track.areaType;
                this.vehicleGroupId = track.vehicleGroupId;
                this.isInBetween = track.isInBetween;
            }
        }
    }
}
