// Stand-in for the ColorPicker UI component: holds a colour; only a user's pick raises onColorChangedByUser.
using System;
using UnityEngine;

public class ColorPicker : MonoBehaviour
{
    /// <summary>Raised when the user picks a colour, not when code sets one.</summary>
    public event Action<Color> onColorChangedByUser;

    /// <summary>Stand-in only: the colour the picker shows.</summary>
    public Color CurrentColor { get; private set; } = Color.white;

    /// <summary>Shows the colour without raising onColorChangedByUser.</summary>
    public void SetColor(Color color)
    {
        CurrentColor = color;
    }

    /// <summary>Stand-in only: the user picks a colour.</summary>
    public void PickByUser(Color color)
    {
        CurrentColor = color;
        onColorChangedByUser?.Invoke(color);
    }
}
