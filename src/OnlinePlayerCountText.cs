/*
 * Shows Photon's count of online players followed by a localized label, refreshed every
 * updateEverySecs seconds.
 */
using TMPro;
using UnityEngine;

public class OnlinePlayerCountText : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI text;
    public float updateEverySecs = 5f;
    float elapsedTime;
    string playerStr;

    void Start()
    {
        playerStr = GameController.Instance.GetLanguage("multiplayer_playeronline");

        // Starting at the full interval makes the first Update refresh the text right away.
        elapsedTime = updateEverySecs ;
    }

    void Update()
    {
        elapsedTime += Time.deltaTime;
        if (elapsedTime >= updateEverySecs)
        {
            UpdateText();
            elapsedTime = 0;
        }
    }

    void UpdateText()
    {
        text.text = PhotonNetwork.countOfPlayers.ToString() + " " + playerStr  ;
    }
}
