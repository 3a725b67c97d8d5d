/*
 * Controls one lobby row for a Photon player. SetData stores the player, shows the nickname and
 * marks the row Master when the player's UserId matches the room's "ownr" property. RefreshData
 * and RefreshMaster do nothing until the room's custom properties are complete. The kick button is
 * shown only to the master client on rows for other players, and clicking it passes this row's
 * player to BOPlayerQueuer.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerLobbyItem : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI userNameText;
    [SerializeField] TextMeshProUGUI masterText;
    [SerializeField] TextMeshProUGUI pingText;
    [SerializeField] TextMeshProUGUI pingQualityText;
    [SerializeField] TextMeshProUGUI readyText;
    [SerializeField] RawImage playerImage;
    [SerializeField] RectTransform loadingOverlay;
    [SerializeField] Button KickButton;
  

    Sprite currentSprite;
    PhotonPlayer player;

    public PhotonPlayer Player { get { return player; } }

    void Awake()
    {
        // Every row starts as Not Ready until SetReady is called.
        SetReady(false);
        KickButton.onClick.AddListener(KickButton_OnClick);
    }

    public void ShowLoading(bool value)
    {
        loadingOverlay.gameObject.SetActive(value);
    }

    /// <summary>
    /// Requires the client to be in a room that has an "ownr" property, because that value is read
    /// and converted to a string.
    /// </summary>
    public void SetData(PhotonPlayer player)
    {
        this.player = player;
        userNameText.text = player.NickName;

        Debug.Log("is in room? " + PhotonNetwork.inRoom);

        var ownerId = PhotonNetwork.room.CustomProperties["ownr"].ToString();

        if (player.UserId == ownerId)
        {
            SetupMaster();
        }
        else
        {
            SetupClient();
        }

        RefreshData();
    }

    /// <summary>
    /// The master and client labels change only when a non-null new master is given.
    /// </summary>
    public void RefreshMaster(PhotonPlayer newMasterClient)
    {
        if (!BOMultiplayerAuth.Instance.IsCurrentRoomCustomPropertiesComplete()) return;

        var newMasterId = string.Empty;

        if (newMasterClient != null)
        {
            newMasterId = newMasterClient.UserId;

            if (player.UserId == newMasterId)
            {
                SetupMaster();
            }
            else
            {
                SetupClient();
            }
        }
    }

    void SetupClient()
    {
        masterText.text = "Client";
        readyText.gameObject.SetActive(true);
    }

    void SetupMaster()
    {
        masterText.text = "Master";
        readyText.gameObject.SetActive(false);
    }

    public void RefreshData()
    {
        if(!BOMultiplayerAuth.Instance.IsCurrentRoomCustomPropertiesComplete()) return;
        if (PhotonNetwork.isMasterClient && PhotonNetwork.player.UserId != player.UserId)
        {
            KickButton.gameObject.SetActive(true);
        }
        else
        {
            KickButton.gameObject.SetActive(false);
        }

        if (player.CustomProperties.ContainsKey("ping"))
        {
            // The cast requires "ping" to be stored as an int.
            var ping = (int)player.CustomProperties["ping"];
            SetPing(ping);
        }
        else
        {
            pingText.text = string.Empty;
            pingQualityText.text = string.Empty;
        }
    }

    /// <summary>
    /// Values up to 250 show Nice, 251 to 500 show Well, and higher values show Poor, so 320 shows
    /// Well.
    /// </summary>
    public void SetPing(int pingValue)
    {
        pingText.text = pingValue.ToString();

        if(pingValue <= 250)
        {
            pingQualityText.text = "Nice";
        } 
        else if(pingValue > 250 && pingValue <= 500)
        {
            pingQualityText.text = "Well";
        }
        else
        {
            pingQualityText.text = "Poor";
        }
    }

    public void SetImage(Texture image)
    {
        playerImage.texture = image;
    }

    public void SetInactive(bool isInactive)
    {
    }

    public void SetReady(bool isReady)
    {
        if (isReady)
        {
            readyText.text = "<color=\"green\">Ready</color>";
        }
        else
        {
            readyText.text = "<color=\"red\">Not Ready</color>";
        }
    }

    void KickButton_OnClick()
    {
        BOPlayerQueuer.Instance.KickPlayer(player);
    }
}
