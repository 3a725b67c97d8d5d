/*
 * Pairs a numeric report reason ID with its display text.
 */
using System;
using UnityEngine;

namespace BusSimulator.Core
{
    [Serializable]
    public class ReportReason
    {
        public int id;
        public string text;

        public ReportReason() { }
    }
}
