/*
 * Holds the Toggle the report menu uses to show a reason's selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReasonButtonItem : MonoBehaviour
{
    public Toggle toggle;

    void Awake()
    {
        
    }

    void Start()
    {
    }
    
    void Update()
    {
    }
}
