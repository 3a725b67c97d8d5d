using UnityEngine;

/// <summary>
/// Shows its tab by moving its RectTransform last among its siblings, so it draws on top.
/// </summary>
public class WheelSubMenu : GarageSubMenu
{
    public override void ShowTab()
    {
        RectTransform rect = GetComponent<RectTransform>();
        if(rect != null)
        {
            rect.SetAsLastSibling();
        }
    }
}
