// Stand-in for iTS traffic's TSNavigation (with the game's overtaking and Melipir additions): holds the car's lane and its neighbours; no navigation.
using UnityEngine;

public class TSNavigation : MonoBehaviour
{
    public int currentLane;
    /// <summary>The lanes beside currentLane, -1 when there is none.</summary>
    public int leftLane = -1;
    public int rightLane = -1;
    public bool overTaking;

    public int GetLeftLane()
    {
        return leftLane;
    }

    public int GetRightLane()
    {
        return rightLane;
    }

    /// <summary>Whether there is a lane to move aside into (right when toRight, else left).</summary>
    public bool CheckCanMelipir(bool toRight)
    {
        return (toRight ? rightLane : leftLane) != -1;
    }

    /// <summary>Puts the car in the neighbouring lane, when there is one (the neighbours are left for the caller to set).</summary>
    public void Melipir(bool toRight)
    {
        if (CheckCanMelipir(toRight)) currentLane = toRight ? rightLane : leftLane;
    }
}
