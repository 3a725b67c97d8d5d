/*
 * Unity component that connects the game's ad slots to the GreedyGame SDK. On Awake it builds an
 * id-to-unit lookup and a unit list from the inspector data. Initialize, on Android only, passes
 * that list to the SDK agent and marks the manager ready, after which Update can refresh campaigns
 * on a timer. HUD buttons are registered as floating units and world billboards as native units,
 * the latter by attaching GreedyRegistration components. A native billboard counts as showing an
 * ad when its material texture differs from the transparent placeholder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BusSimulator;
using BusSimulator.Modules;
using UnityEngine;
using GreedyGame.Runtime;
using GreedyGame.Commons;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BusSimulator.Core;

public class GreedyManager : MonoBehaviour
{
    public unitData[] unitData;
    public Texture defaultTexture;
    public Texture transparentTexture;
    public Material[] targetMaterials;
    public bool isNativeUnitApplied { get; set; }
    public bool isFloatUnitApplied { get; set; }
    /// <summary>
    /// Set to true by the agent listener's available callback; Start resets all three flags to
    /// false.
    /// </summary>
    public bool isGreedyAdsAvailable { get; set; }

    /// <summary>
    /// Seconds accumulated toward the next timed refresh; reset after each refresh and by
    /// ResetRefreshTimer.
    /// </summary>
    float refreshTime;
    GameController gameController;
    private bool hasInit = false;

    public Dictionary<string, string> unitDataLookup = new Dictionary<string, string>();
    List<string> unitList = new List<string>();
    void Awake()
    {
        gameController = GameController.Instance;
        refreshTime = 0;
        if (targetMaterials.Length > 0)
        {
            foreach (Material material in targetMaterials)
            {
                material.EnableKeyword("_MainTex");
            }
        }

        // Built in Awake so the lookup and unit list exist before Initialize or getUnitID are
        // used.
        SetDictionary();
    }

    void Start()
    {
        isGreedyAdsAvailable = false;
        isNativeUnitApplied = false;
        isFloatUnitApplied = false;
    }

    void Update()
    {
        // A timed refresh needs a completed Initialize, the controller's test flag and the
        // time-based ad setting, and time spent loading does not count. Example: with an interval
        // of 30, the refresh fires on the first frame where accumulated time reaches 30, then
        // counting restarts from 0.
        if (hasInit && gameController.testRefresh)
        {
            if (gameController.database.adSetting.greedygame.timeBased)
            {
                if (gameController.GameState != GameState.ON_LOADING)
                {
                    refreshTime += Time.deltaTime;
                    if (refreshTime >= gameController.database.adSetting.greedygame.interval)
                    {
                        Debug.Log("greedy - refresh greedy based on time");
                        GreedyGameAgent.Instance.startEventRefresh();
                        refreshTime = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// On other platforms it returns without touching the SDK, so hasInit stays false and Update
    /// never refreshes.
    /// </summary>
    public void Initialize()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            var adConfig = new GGAdConfig();
            //mentioning the ad unit ids which should be handled by greedygame
            adConfig.addUnitList(unitList);
            //passing the flag for enabling Admob Ad pipelining
            adConfig.enableAdmobMediation(gameController.database.adSetting.greedygame.enableAdmob);
            //Initialising GreedyGame Ad Agent's listener
            adConfig.setListener(new GreedyAgentListener());
            //initializing greedyGame ad's agent
            GreedyGameAgent.Instance.init(adConfig);

            Debug.Log("Greedy Game has been initialize");

            hasInit = true;
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Dictionary.Add throws on a repeated key, so each unit data id must be unique. The unit list
    /// keeps every unit id in inspector order.
    /// </summary>
    private void SetDictionary()
    {
        unitDataLookup.Clear();
        unitList.Clear();

        foreach (var data in unitData)
        {
            unitDataLookup.Add(data.id, data.unitID);
            unitList.Add(data.unitID);
        }
    }

    /// <summary>
    /// Removes every click listener on the button, not only the one RegisterFloatUnit added, then
    /// detaches the button from the SDK.
    /// </summary>
    internal void UnregisterFloatUnit(Button floatUnitButton)
    {
        if(floatUnitButton != null)
        {
            floatUnitButton.onClick.RemoveAllListeners();
            GreedyGameAgent.Instance.unregisterGameObject(floatUnitButton.gameObject);
        }
    }

    /// <summary>
    /// The placeholder is the supplied texture, or the transparent one if none is given. When the
    /// SDK returns a texture different from that placeholder, it goes on the button's RawImage and
    /// success runs; otherwise the placeholder is restored and failed runs. The placeholder is
    /// handed over with an as-cast to Texture2D, so any other texture type arrives as null.
    /// Clicking the button opens the engagement window for the unit.
    /// </summary>
    public void RegisterFloatUnit(Button floatUnitButton, string unitId, Action success, Action failed, Texture defaultTex = null)
    {
        Texture defaultTexture;

        RawImage rawImage = null;
        
        GameObject target = floatUnitButton.gameObject;

        if(defaultTex == null)
        {
            defaultTexture = transparentTexture;
        }
        else
        {
            defaultTexture = defaultTex;
        }

        GreedyGameAgent.Instance.registerGameObject(target, defaultTexture as Texture2D, unitId, (unitID, brandedTexture) => {
            if (brandedTexture != null && brandedTexture != defaultTexture)
            {
                rawImage = target.GetComponent<RawImage>();
                if(rawImage != null)
                {
                    rawImage.texture = brandedTexture;
                }
                success();
            }
            else
            {
                rawImage = target.GetComponent<RawImage>();
                if(rawImage != null)
                {
                    rawImage.texture = defaultTexture;
                }
                failed();
            }
        });

        floatUnitButton.onClick.AddListener(delegate
        {
            GreedyGameAgent.Instance.showEngagementWindow(unitId);
        });
    }

    /// <summary>
    /// Returns null both when the lookup is empty and when the key is missing.
    /// </summary>
    public string getUnitID(string key)
    {
        string temp;
        if (unitDataLookup.Count > 0)
        {
            if (unitDataLookup.TryGetValue(key, out temp))
            {
                return temp;
            }
            else
            {
                return null;
            }
        }

        return null;
    }

    public void SetupGreedyOnMain(Scene sceneName, LoadSceneMode mode)
    {
        Debug.Log("greedy - SetupGreedyOnMain running");
        // Unsubscribes itself first, so it runs once per subscription to sceneLoaded.
        SceneManager.sceneLoaded -= SetupGreedyOnMain;
        if (isGreedyAdsAvailable && !isNativeUnitApplied)
        {
            Debug.Log("greedy - trigger show native from native unit manager");
        }
    }

    //this is to refresh ads
    public void ResetRefreshTimer()
    {
        refreshTime = 0;
    }

    /// <summary>
    /// Reads the first shared material's main texture as the ad. Anything other than the
    /// transparent placeholder, on an object active in the hierarchy, counts as showing an ad. The
    /// object must have a MeshRenderer.
    /// </summary>
    public bool IsNativeAdsActive(GameObject nativeObject)
    {
        bool isActive = false;
        MeshRenderer mshRender = nativeObject.GetComponent<MeshRenderer>();
        Texture actives = mshRender.sharedMaterials[0].GetTexture("_MainTex");

        if (actives != transparentTexture && nativeObject.activeInHierarchy)
        {
            isActive = true;
            return isActive;
        }
        else
        {
            return isActive;
        }
    }

    public void SetupNativeObjectForAdmob()
    {
        // Only the first group named Iklan is processed; the break ends the search there.
        qb_Group[] qbgroups = FindObjectsOfType<qb_Group>();
        List<string> ids = new List<string>();

        for (int i = 0; i < qbgroups.Length; i++)
        {
            if (qbgroups[i].groupName == "Iklan")
            {
                GreedyObject[] nativeAds = qbgroups[i].gameObject.GetComponentsInChildren<GreedyObject>();
                for (int j = 0; j < nativeAds.Length; j++)
                {
                    // Registers each distinct id once, so several billboards sharing an id get a
                    // single registration, on the first one found.
                    if (j == 0)
                    {
                        ids.Add(nativeAds[j].id);
                        RegisterObject(nativeAds[j]);
                    }
                    else
                    {
                        if (!ids.Contains(nativeAds[j].id))
                        {
                            ids.Add(nativeAds[j].id);
                            RegisterObject(nativeAds[j]);
                        }
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// AddComponent runs the new component's Awake at once, and that Awake reads this object's
    /// admob board. The fields set next are in place before its Start registers with the SDK.
    /// </summary>
    void RegisterObject(GreedyObject greedyObject)
    {
        GreedyRegistration gr;
        gr = greedyObject.gameObject.AddComponent<GreedyRegistration>();
        gr.unitId = greedyObject.id;
        gr.defaultTexture = gameController.greedyManager.transparentTexture;
        gr.materialIndex = 0;
    }
}
