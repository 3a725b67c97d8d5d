using UnityEngine.UI;
using PathologicalGames;
using BusSimulator.Core;
using BusSimulator.Garage;
using UnityEngine;

/// <summary>
/// Holds the two Text fields an operator entry displays. It has no behaviour.
/// </summary>
public class OperatorItem : MonoBehaviour
{
    public Text title;
    public Text jaminan;
}
