/*
 * Holds one popup button: its label, click action, colour, size, optional image, and whether
 * clicking keeps the paused state. The label is translated through GetLanguage unless
 * translateMessage is false. A missing colour falls back to an opaque grey.
 */
using System;
using UnityEngine;

public class PopupAction
{
	public string Message;
	public Action Action;
    public bool bigButton;
    public Color color;
    public ButtonImage image;

    public bool IsStayOnCurrentGameState;

    public PopupAction(string Message, Action Action = null, bool isStayOnCurrentGameState = false, bool bigButton = false, Color32? color=null, ButtonImage image = null, bool translateMessage = true)
    {
        if (translateMessage)
        {
            this.Message = GameController.Instance.GetLanguage(Message);
        }
        else
        {
            this.Message = Message;
        }

        this.Action = Action;
        IsStayOnCurrentGameState = isStayOnCurrentGameState;
        this.bigButton = bigButton;
        this.color = color != null ? (Color)color : (Color)new Color32(0x77, 0x7c, 0x81, 0xff);
        this.image = image;
    }

    /// <summary>
    /// position goes to the image's anchoredPosition and size to its sizeDelta, and spriteName must
    /// match a sprite in Popup's spriteBank.
    /// </summary>
    public class ButtonImage
    {
        public string spriteName;
        public Vector2 size;
        public Vector2 position;
    }
}
