/*
 * Holds a layer name as a string constant.
 */
using UnityEngine;

public class LayerManager
{
	public const string LayerRoof = "Roof";
}
