/*
 * Holds references to two UI Text fields, title and jaminan.
 */
using UnityEngine.UI;
using BusSimulator.Core;
using UnityEngine;

public class OperatorItem : MonoBehaviour
{
    public Text title;
    public Text jaminan;
}
