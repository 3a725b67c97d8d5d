/*
 * Caches one livery texture per player user id and limits how many network cars download their
 * livery at once. Download queues each car only once, and a single long-lived coroutine drains
 * that queue. It starts each car's download and pauses while the number in flight is at the
 * configured limit. Completion callbacks and the car-destroyed event shrink the in-flight list,
 * which lets the coroutine continue. Cached textures are destroyed on leaving the lobby, on
 * joining a different room, or on loading a scene named in the handler's DestroyedInScene list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
[AddComponentMenu("LIVERY_MANAGER")]
public class BOLiveryManager : Photon.PunBehaviour
{
   public static BOLiveryManager _Instance;
   public SendMethod sendMethod = SendMethod.PHOTON_RPC;

   public static BOLiveryManager Instance
   {
      get
      {
         // Finds the scene instance lazily on first access and caches it; this stays null if no
         // such component exists.
         if (_Instance == null) _Instance = FindObjectOfType<BOLiveryManager>();
         return _Instance;
      }
   }

   /// <summary>
   /// Holds the same keys as the dictionary so Clear can walk them by index; Add and Remove always
   /// change both together.
   /// </summary>
   private List<string> playerLiveryKeyList = new List<string>(); //player key list
   private Dictionary<string, BOLiveryData> playerLiveryDict = new Dictionary<string, BOLiveryData>(); //player key

   private string lastJoinedRoom = string.Empty;

   private bool isDownloadRunning = false;
   private Coroutine downloadRoutine;

   private Queue<NetworkCar> networkCarCurrentDownloadQueue = new Queue<NetworkCar>();
   /// <summary>
   /// Cars that have already been queued; a car is queued at most once until its destroyed event
   /// removes it from here.
   /// </summary>
   private HashSet<NetworkCar> networkCarHistoryCache = new HashSet<NetworkCar>();
   private List<NetworkCar> currentlyDownloadingSet = new List<NetworkCar>();

   private void Awake()
   {
      SceneManager.sceneLoaded += SceneManager_sceneLoaded;
      EventManager.AddListener<MultiplayerEvents.NetworkCarDestroyed>(OnNetworkCarDestroyed);
   }

   private void OnDestroy()
   {
      EventManager.RemoveListener<MultiplayerEvents.NetworkCarDestroyed>(OnNetworkCarDestroyed);
   }

   private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
   {
      for (int i = 0; i < BOGameObjectHandler.Instance.DestroyedInScene.Length; i++)
      {
         if (BOGameObjectHandler.Instance.DestroyedInScene[i] == arg0.name)
         {
            Clear();
            break;
         }
      }
   }

   public void Add(string userId, Texture2D texture)
   {
      Debug.Log("add to cache:" + userId);
      // A duplicate user id is ignored and the first texture is kept; the new texture is not
      // destroyed here.
      if (!playerLiveryDict.ContainsKey(userId) && !playerLiveryKeyList.Contains(userId))
      {
         BOLiveryData data = new BOLiveryData();
         data.texture = texture;
         playerLiveryDict.Add(userId, data);
         playerLiveryKeyList.Add(userId);
      }
   }

   public void Remove(string userId)
   {
      if (playerLiveryDict.ContainsKey(userId) && playerLiveryKeyList.Contains(userId))
      {
         playerLiveryDict.Remove(userId);
         playerLiveryKeyList.Remove(userId);
      }
   }

   public BOLiveryData Get(string userId)
   {
      BOLiveryData data = null;
      if (playerLiveryDict.TryGetValue(userId, out data))
      {
         return data;
      }
      else
      {
         return null;
      }
   }

   public void Clear()
   {
      for (int i = 0; i < playerLiveryKeyList.Count; i++)
      {
         // Skips the shared resized texture so it is not destroyed along with the per-player
         // textures.
         if (playerLiveryDict[playerLiveryKeyList[i]].texture != BOImageHolder.Instance.resizedTex) //failsafe if for unknown reason getting destroyed resized tex
         {
            Destroy(playerLiveryDict[playerLiveryKeyList[i]].texture);
         }
      }
      playerLiveryKeyList.Clear();
      playerLiveryDict.Clear();
   }

   public override void OnJoinedRoom()
   {
      // Dropping in-flight tracking on join also releases a coroutine that is waiting at the
      // download limit.
      currentlyDownloadingSet.Clear();
      // Rejoining the same room keeps the cached liveries, while a different room name clears
      // them.
      if (lastJoinedRoom != null && lastJoinedRoom != PhotonNetwork.room.Name)
      {
         Clear();
      }
      lastJoinedRoom = PhotonNetwork.room.Name;
   }

   public override void OnLeftLobby()
   {
      Clear();
   }

   public void Download(NetworkCar car)
   {
      if (!networkCarHistoryCache.Contains(car))
      {
         networkCarHistoryCache.Add(car);
         networkCarCurrentDownloadQueue.Enqueue(car);
         // The coroutine never exits on its own, and the flag is false while it is idle, so the
         // old routine is stopped and a new one started to avoid two running.
         if (!isDownloadRunning)
         {
            if (downloadRoutine != null) StopCoroutine(downloadRoutine);
            downloadRoutine = StartCoroutine(IEDownload());
         }
      }
   }

   private IEnumerator IEDownload()
   {
      while (true)
      {
         if (networkCarCurrentDownloadQueue.Count > 0)
         {
            isDownloadRunning = true;
         }

         while (networkCarCurrentDownloadQueue.Count > 0)
         {
            NetworkCar car = networkCarCurrentDownloadQueue.Dequeue();
            if (car != null)
            {
               currentlyDownloadingSet.Add(car);
               car.CommenceDownloadLiveryImage(() =>
               {
                  Debug.Log("FINISHED DOWNLOAD: " + car.player.np.NickName);
                  currentlyDownloadingSet.Remove(car);
               });
               // For example, with a limit of 2, starting the second car brings the count to 2, so
               // the loop waits until a callback or destroyed event removes one.
               if (currentlyDownloadingSet.Count >= GameController.Instance.database.gameConfig.multiplayer.livery.maxSimultaneousDownload)
               {
                  yield return new WaitWhile(() => { return currentlyDownloadingSet.Count >= GameController.Instance.database.gameConfig.multiplayer.livery.maxSimultaneousDownload; });
               }
            }
         }

         // The flag clears only when nothing is queued and nothing is in flight.
         if (networkCarCurrentDownloadQueue.Count <= 0 && currentlyDownloadingSet.Count <= 0)
         {
            isDownloadRunning = false;
         }

         // Yields one frame per pass so the endless loop does not block the game.
         yield return null;
      }
   }

   private void OnNetworkCarDestroyed(MultiplayerEvents.NetworkCarDestroyed eve)
   {
      // Removing the car from the history lets it be queued again, and removing it from the
      // in-flight list frees a download slot.
      networkCarHistoryCache.Remove(eve.networkCar);
      currentlyDownloadingSet.Remove(eve.networkCar);
   }

   public class BOLiveryData
   {
      public Texture2D texture;
   }

   public enum SendMethod
   {
      PHOTON_RPC,
      BUSSID_SERVER
   }
}
