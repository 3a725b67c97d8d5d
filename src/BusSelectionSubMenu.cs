/*
 * Garage submenu whose show and hide only switch its own object and tab indicator, ignoring the
 * target tab.
 */
using UnityEngine;
using BusSimulator.Core;

public class BusSelectionSubMenu : GarageSubMenu
{
    public override void ShowTab()
    {
        gameObject.SetActive(true);
        tabIndicator.SetActive(true);

    }

    public override void HideTab(int targetTab)
    {
        gameObject.SetActive(false);
        tabIndicator.SetActive(false);
    }
}
