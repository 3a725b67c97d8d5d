/*
 * Holds one leaderboard row; the constructor turns a zero-based position into a one-based rank, so
 * 0 becomes 1.
 */
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class LeaderboardItemData
{
    public int Position;
    public string Name;
    public int Value;

    public LeaderboardItemData(int position, string name, int value)
    {
        this.Position = position + 1;
        this.Name = name;
        this.Value = value;
    }
}
