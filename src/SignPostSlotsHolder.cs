/*
 * Holds a sign board's slots, each made of a label, an icon image and an arrow. The RectTransform
 * templates hold the layouts that FillSignPost copies onto a slot, depending on whether its icon
 * shows.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SignPostSlotsHolder : MonoBehaviour
{
    [System.Serializable]
    public class SignSlot { 
        public TextMeshProUGUI Label;
        public Image IconSlot;
        public GameObject Arrow;
    }

    public RectTransform IconSlotTemplate;
    public RectTransform LabelWithoutIconTemplate;
    public RectTransform LabelWithIconTemplate;

    public List<SignSlot> Slots = new List<SignSlot>();

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
