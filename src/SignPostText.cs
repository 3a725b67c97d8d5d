/*
 * Sets a world-space TextMeshPro sign's text when the player spawns on a portal. The text depends
 * on the sign's signType and on whether its portalFrom matches the place the player arrived from.
 * Only NEXT_CITY and CURRENT_STATION signs are changed; other types keep their text. The required
 * SignPostTextPreview component shows placeholder text in the editor.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshPro))]
[RequireComponent(typeof(SignPostTextPreview))]
public class SignPostText : MonoBehaviour
{
    
    public GameObject EmptyReplacer;
    public SignPostController.SignType signType;
    [SerializeField]
    private TextMeshPro text;
    public string portalFrom;

    private void Awake()
    {
        // Subscribed here and removed in OnDestroy, so the handler never runs on a destroyed sign.
        EventManager.AddListener<GameplayEvent.PlayerSpawnedOnPortal>(OnPlayerSpawnedOnPortal);
    }

    private void OnDestroy()
    {
        
        EventManager.RemoveListener<GameplayEvent.PlayerSpawnedOnPortal>(OnPlayerSpawnedOnPortal);
    }

    void Start()
    {
        
    }

    void Update()
    {
        
    }
    void OnPlayerSpawnedOnPortal(GameplayEvent.PlayerSpawnedOnPortal eve)
    {
        // In every branch below, the station sign shows "Terminal " followed by the station label.
        var stationLabel = "Terminal " + eve.Properties.CurrentStationLabel;
        var nextCityLabel = eve.Properties.NextCityLabel;
        var prevCityLabel = eve.Properties.PrevCityLabel;

        Debug.Log(eve.Properties.PortalId);

        // For the fixed id "S-01", the sign's portalFrom is compared with the scene's entry gate
        // id. The matching next-city sign shows the next city, and the other next-city signs are
        // deactivated.
        if (eve.Properties.PortalId == "S-01")
        {
            var gateReference = GameController.Instance.sceneController.CurrentSceneData.GetEntryGate();
            if (portalFrom == gateReference.id)
            {
                if (signType == SignPostController.SignType.NEXT_CITY)
                {
                    text.text = nextCityLabel;
                }
                else if (signType == SignPostController.SignType.CURRENT_STATION)
                {
                    text.text = stationLabel;
                }
            }
            else
            {
                if (signType == SignPostController.SignType.NEXT_CITY)
                {
                    gameObject.SetActive(value: false);
                    text.text = prevCityLabel;
                }
                else if (signType == SignPostController.SignType.CURRENT_STATION)
                {
                    text.text = stationLabel;
                }
            }
        }
        else {
            // A sign whose portalFrom equals the spawn portal shows the next city; any other sign
            // shows the previous city. In either case, an empty label deactivates the sign
            // instead.
            if (portalFrom == eve.Properties.PortalId)
            {
                if (signType == SignPostController.SignType.NEXT_CITY)
                {
                    if (nextCityLabel == string.Empty)
                    {
                        gameObject.SetActive(value: false);
                    }
                    else
                    {
                        text.text = nextCityLabel;
                    }
                }
                else if (signType == SignPostController.SignType.CURRENT_STATION)
                {
                    text.text = stationLabel;
                }
            }
            else
            {
                if (signType == SignPostController.SignType.NEXT_CITY)
                {
                    if (prevCityLabel == string.Empty)
                    {
                        gameObject.SetActive(value: false);
                    }
                    else
                    {
                        text.text = prevCityLabel;
                    }
                }
                else if (signType == SignPostController.SignType.CURRENT_STATION)
                {
                    text.text = stationLabel;
                }
            }
        }
    }
}
