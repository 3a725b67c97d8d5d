/*
 * Builds a thumbnail of each room player's bus and hands it to that player's lobby row.
 * LoadPreviewBuses scans the Photon player list, and for each player with a NetworkCar not yet
 * tracked it registers a destroy handler and an image callback, records the user id and requests
 * the livery download. The callback spawns the preview bus, applies the received or default
 * livery, renders it once through a temporary camera into a new render texture, passes that
 * texture to the lobby item and destroys the bus and camera. Tracked ids whose players have left
 * are dropped at the end of each scan, and the textures are released in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using BusSimulator.Menu;
using BusSimulator.Core;
public class BOPlayerPreviewer : MonoBehaviour
{
    /// <summary>
    /// Setting this makes the next Update run LoadPreviewBuses once and then clear the flag.
    /// </summary>
    public bool DOLoadPreviewBuses;
    Vector3 initialPreviewPos = new Vector3(1000, 1000, 1000);
    /// <summary>
    /// Each preview bus is placed SerialNumber steps along x from the initial position, so with
    /// SerialNumber 3 it sits at (1300, 1000, 1000).
    /// </summary>
    Vector3 distanceBetweenPreviewPos = new Vector3(100, 0, 0);
    /// <summary>
    /// The dictionary and the list hold the same user ids. The list is walked by index during
    /// removal, and the dictionary keeps the car for each id.
    /// </summary>
    Dictionary<string, NetworkCar> currentPreviewCarDict = new Dictionary<string, NetworkCar>();
    List<string> currentPreviewCarList = new List<string>();
    /// <summary>
    /// Holds the user ids that have a NetworkCar in the current scan, rebuilt on every call.
    /// </summary>
    List<string> tmpNetworkCarUserIdList = new List<string>();

    Vector3 cameraPositionOffset = new Vector3(4, 1.99f, 9.25f);
    Vector3 cameraEulerAngles = new Vector3(0, 209.69f, 0);

    public MultiplayerRoomMenu roomMenu;
    /// <summary>
    /// Collects every render texture created by the image callback so OnDestroy can destroy them
    /// all.
    /// </summary>
    List<RenderTexture> renderTextureList = new List<RenderTexture>();

    /// <summary>
    /// Holds the most recently created texture, which the camera and the lobby item read within the
    /// same callback.
    /// </summary>
    RenderTexture renderTexture;

    // Update is called once per frame
    void Update()
    {
        if (DOLoadPreviewBuses)
        {
            LoadPreviewBuses();
            DOLoadPreviewBuses = false;
        }
    }

    public void LoadPreviewBuses()
    {
        tmpNetworkCarUserIdList.Clear();

        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            string userId = PhotonNetwork.playerList[i].UserId;
            NetworkCar networkCarToCheck = BOGameObjectHandler.Instance.GetNetworkCar(userId);
            if (networkCarToCheck != null)
            {
                tmpNetworkCarUserIdList.Add(userId);

                // This guard keeps each car from being subscribed more than once while its user id
                // stays tracked.
                if (!currentPreviewCarDict.ContainsKey(userId))
                {
                    networkCarToCheck.DONDestroy += NetworkCar_OnDestroy;
                    // The callback argument is the livery texture; null makes the code fall back
                    // to the bus's default livery.
                    networkCarToCheck.SubscribeSetImage((x)=> 
                    {

                          var result = (GameObject)Instantiate(Resources.Load("PreviewBus/" + networkCarToCheck.carObjectPath) as GameObject);

                        renderTexture = Instantiate(Resources.Load("Textures/CamTex") as RenderTexture);
                        renderTextureList.Add(renderTexture);


                        result.transform.position = new Vector3(initialPreviewPos.x + (distanceBetweenPreviewPos.x * networkCarToCheck.SerialNumber), initialPreviewPos.y, initialPreviewPos.z);

                        var accessoryComponent = result.GetComponentInChildren<VehicleAccessoryController>(true);
                        if(accessoryComponent != null)
                        {
                            Debug.Log("BUS ACCESSORY MODEL:" + networkCarToCheck.busAccessoryModel);
                            accessoryComponent.SetBusAccessories(networkCarToCheck.busAccessoryModel, networkCarToCheck.busAccessoryColor, networkCarToCheck.busAccessoryText, networkCarToCheck.busStrobeColor, true, networkCarToCheck.player.np.UserId);
                        }

                        BusTexture[] busTextures = result.GetComponentsInChildren<BusTexture>();


                        if (result == null) { Debug.LogError("Preview Bus Object was null"); return; }
                        if (busTextures == null) { Debug.LogError("Bus texture was null on preview"); return; }

                        // The fallback looks up the bus by carObjectPath in Database and loads
                        // "Textures/" plus its defaultLivery from Resources.
                        if (x == null)
                        {
                            Debug.LogWarning("Received livery null");
                            Bus bna = Database.GetBus(networkCarToCheck.carObjectPath);

                            var gameobjectComponent = bna.defaultLivery;
                            var livTexResourcesPath = "Textures/" + gameobjectComponent;
                            Texture2D liveryTexture = Resources.Load(livTexResourcesPath) as Texture2D;
                            Debug.Log(liveryTexture.format);
                            for (int j = 0; j < busTextures.Length; j++)
                            {
                                busTextures[j].CloneMaterials();
                                busTextures[j].SetLiveryTexture(liveryTexture);
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Setup livery texture");
                            Debug.Log(x.format);
                            for (int j = 0; j < busTextures.Length; j++)
                            {
                               busTextures[j].CloneMaterials();
                               busTextures[j].SetLiveryTexture(x);

                            }
                        }

                        var cam = new GameObject().AddComponent<Camera>();
                        cam.clearFlags = CameraClearFlags.SolidColor;
                        // A far clip of 20 is well under the 100-unit spacing, so neighbouring
                        // preview buses fall outside the render.
                        cam.farClipPlane = 20;
                        cam.backgroundColor = Color.white;
                        // For SerialNumber 3 the camera sits at (1304, 1001.99, 1009.25), facing
                        // yaw 209.69.
                        cam.transform.position = result.transform.position + cameraPositionOffset;
                        cam.transform.eulerAngles = cameraEulerAngles;
                        cam.targetTexture = renderTexture;
                        // Renders a single frame, then detaches the texture so it keeps that image
                        // after the camera is destroyed.
                        cam.Render();
                        cam.targetTexture = null;
                        RenderTexture.active = null;

                        if (roomMenu != null)
                        {
                            PlayerLobbyItem playerLobbyItem = null;

                            // The lobby row is found by the car owner's user id; if no row exists
                            // yet, no image is set.
                            if (roomMenu.currentPlayerLobbyItemDict.TryGetValue(networkCarToCheck.player.np.UserId, out playerLobbyItem) && renderTexture != null && playerLobbyItem != null)
                            {
                                playerLobbyItem.SetImage(renderTexture);
                                playerLobbyItem.ShowLoading(false);
                            }
                        }
                        // Only the rendered texture is kept; the spawned bus and the camera exist
                        // just for this one render.
                        Destroy(result);
                        Destroy(cam.gameObject);
                    });
                    currentPreviewCarDict.Add(userId, networkCarToCheck);
                    currentPreviewCarList.Add(userId);
                    // The download is requested only after the callback is subscribed and the id
                    // is recorded.
                    BOLiveryManager.Instance.Download(networkCarToCheck);
                }
            }
        }

        tmpNetworkCarUserIdList.Sort();

        // The loop walks backwards so RemoveAt does not shift entries that have not been visited
        // yet.
        for (int k = currentPreviewCarList.Count - 1 ; k >= 0 ; k--)
        {
            var userId = currentPreviewCarList[k];
            if (!tmpNetworkCarUserIdList.Contains(userId))
            {
                NetworkCar carToRemove = null;

                if(currentPreviewCarDict.TryGetValue(userId, out carToRemove))
                {
                    currentPreviewCarDict.Remove(userId);
                    if (carToRemove != null && carToRemove.gameObject != null) Destroy(carToRemove.gameObject);
                }

                currentPreviewCarList.RemoveAt(k);
            }
        }

    }

    /// <summary>
    /// Removing the id from all three collections makes a later scan treat that player's car as new
    /// and subscribe to it again.
    /// </summary>
    void NetworkCar_OnDestroy(NetworkCar networkCar)
    {
        currentPreviewCarDict.Remove(networkCar.player.np.UserId);
        currentPreviewCarList.Remove(networkCar.player.np.UserId);
        tmpNetworkCarUserIdList.Remove(networkCar.player.np.UserId);
    }

    void OnDestroy()
    {
        for (int i = 0; i < renderTextureList.Count; i++)
        {
            Destroy(renderTextureList[i]);
        }
        renderTextureList.Clear();
    }
}
