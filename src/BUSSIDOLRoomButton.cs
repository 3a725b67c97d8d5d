/*
 * Shows one room in a list. SetButtonLabels fills the texts and lock icon from a RoomInfo and
 * stores the room name. A click on the button calls the OnClick delegate with this entry, so the
 * handler can read RoomName.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BUSSIDOLRoomButton : MonoBehaviour {
    /// <summary>
    /// Handlers receive the clicked entry itself, not the room name.
    /// </summary>
    public delegate void _OnClick(BUSSIDOLRoomButton roomButton);

    [SerializeField]
    Button button;

    [SerializeField]
    TextMeshProUGUI roomNameText;

    [SerializeField]
    TextMeshProUGUI playerText;

    [SerializeField]
    TextMeshProUGUI pingText;

    [SerializeField]
    GameObject lockImage;

    private string roomName;

    public _OnClick OnClick;

	// Use this for initialization
	void Start () {
        button.onClick.AddListener(ButtonOnClick);
	}

    public string RoomName {
        get {
            return roomName;
        }
    }

    public void SetButtonLabels(RoomInfo roomInfo) {

        roomNameText.text = roomInfo.Name; // set the naem of the room

        playerText.text = roomInfo.PlayerCount.ToString()  + "/" + roomInfo.MaxPlayers.ToString(); // set number of players

        // The lock icon shows only when the pass property is a non-empty string; a null or empty
        // value hides it.
        string roomPass = (string)roomInfo.CustomProperties["pass"];
        if (roomPass != null && roomPass != string.Empty) {
            lockImage.SetActive(true);
        } else {
            lockImage.SetActive(false);
        }

        // Ping text is set only when the mpng property exists, so otherwise it keeps its earlier
        // text; the value must be boxed as an int or the cast throws.
        if (roomInfo.CustomProperties["mpng"] != null) {
            pingText.text = ((int)roomInfo.CustomProperties["mpng"]).ToString();
        }

        // RoomName stays null until this method runs.
        roomName = roomInfo.Name; // Register the unique id of the room.
    }

    /// <summary>
    /// With no handler assigned, a click does nothing.
    /// </summary>
    void ButtonOnClick() {
        if (OnClick != null) {
            OnClick(this);
        }
    }
}
