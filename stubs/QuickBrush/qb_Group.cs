// Stand-in for QuickBrush's qb_Group: a named group of painted objects.
using UnityEngine;

public class qb_Group : MonoBehaviour
{
    public string groupName;
}
