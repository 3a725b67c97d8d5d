/*
 * Keeps two ordered stacks of visited gates, one for entry gates and one for exit gates, and
 * converts them to and from plain id arrays. Add pushes a gate and copies its current eulerAngles
 * into activeEulerAngles. GetLastVisited returns the newest gate without removing it and refreshes
 * that copy, and RemoveLastVisited pops it. SetGateArray rebuilds both lists from id arrays as new
 * Gate objects that carry only the id set there.
 */
using System;
using System.Collections.Generic;
using BusSimulator.Core;
using Facebook.Unity;
using UnityEngine;

namespace BusSimulator.Modules
{
    [System.Serializable]
    public class GateVisited
    {
        /// <summary>
        /// Entry gates in visit order, with the newest last, so the list works as a stack.
        /// </summary>
        private List<Gate> _enterGateId = new List<Gate>();

        private List<Gate> _exitGateId = new List<Gate>();
        
        public void Add(Gate point, bool isEnter)
        {
            // The orientation is copied before the gate goes into either list, so every recorded
            // gate holds a saved angle.
            point.activeEulerAngles = point.eulerAngles;
            if (isEnter)
            {
                _enterGateId.Add(point);
                // Every entry gate except the one with id "S-01" is closed as soon as it is
                // recorded.
                if (point.id != "S-01")
                {
                    point.Close();
                }
            }
            else
            {
                _exitGateId.Add(point);
            }
        }

        /// <summary>
        /// Returns null when the chosen list is empty. Otherwise it returns the newest gate without
        /// removing it, after copying its current eulerAngles into activeEulerAngles.
        /// </summary>
        public Gate GetLastVisited(bool isEnter)
        {
            if(isEnter){
                if (_enterGateId.Count == 0)
                {
                    return null;
                }
                _enterGateId[_enterGateId.Count-1].activeEulerAngles = _enterGateId[_enterGateId.Count-1].eulerAngles;
                return _enterGateId[_enterGateId.Count-1];
            }
            else{
                if (_exitGateId.Count == 0)
                {
                    return null;
                }
                _exitGateId[_exitGateId.Count-1].activeEulerAngles = _exitGateId[_exitGateId.Count-1].eulerAngles;
                return _exitGateId[_exitGateId.Count-1];
            }
        }

        public void RemoveLastVisited(bool isEnter)
        {
            if (isEnter)
            {
                // The guard makes popping an empty list do nothing instead of throwing.
                if (_enterGateId.Count - 1 >= 0)
                    _enterGateId.RemoveAt(_enterGateId.Count-1);
            }
            else if (_exitGateId.Count - 1 >= 0)
            {
                _exitGateId.RemoveAt(_exitGateId.Count-1);
            }
        }
        
        /// <summary>
        /// Ids come out in visit order, oldest first, and an empty list gives an empty array.
        /// GetExitGateArray works the same way for exit gates.
        /// </summary>
        public string[] GetEnterGateArray()
        {
            string[] temp = new string[_enterGateId.Count];
            for (int i = 0; i < _enterGateId.Count; i++)
            {
                temp[i] = _enterGateId[i].id;
            }

            return temp;
        }
        
        public string[] GetExitGateArray()
        {
            string[] temp = new string[_exitGateId.Count];
            for (int i = 0; i < _exitGateId.Count; i++)
            {
                temp[i] = _exitGateId[i].id;
            }

            return temp;
        }
        
        /// <summary>
        /// Both lists are cleared first, so this replaces the stored history rather than adding to
        /// it. A null array throws at the foreach.
        /// </summary>
        public void SetGateArray(string[] enterGate, string[] exitGate)
        {
            _enterGateId.Clear();
            _exitGateId.Clear();
            foreach (string s in enterGate)
            {
                Gate newGate = new Gate();
                newGate.id = s;
                _enterGateId.Add(newGate);
            }
            foreach (string s in exitGate)
            {
                Gate newGate = new Gate();
                newGate.id = s;
                _exitGateId.Add(newGate);
            }
        }
    }
}
