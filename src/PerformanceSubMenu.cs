/*
 * Derives from GarageSubMenu; its own Start and Update add nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PerformanceSubMenu : GarageSubMenu
{
	void Start ()
	{
		
	}
	
	void Update ()
	{
		
	}
}
