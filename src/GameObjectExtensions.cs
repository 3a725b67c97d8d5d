/*
 * Adds GetActive to GameObject; an inactive parent also makes it false.
 */
using UnityEngine;
public static class GameObjectExtensions
{
    public static bool GetActive(this GameObject target)
    {
        return target.activeInHierarchy;
    }
}
