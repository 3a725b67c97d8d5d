/*
 * Updates the SceneName text with each newly loaded scene's name and offers public calls for
 * garbage collection, unloading unused assets and camera fades.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TestSceneLoadingController : MonoBehaviour
{
    public Text SceneName;
    
    void Start()
    {
        // DontDestroyOnLoad keeps this object and its sceneLoaded handler alive across scene
        // changes, so SceneName is updated on every later load.
        DontDestroyOnLoad(this.gameObject);
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
    }

    private void SceneManager_sceneLoaded(UnityEngine.SceneManagement.Scene arg0, LoadSceneMode arg1)
    {
        SceneName.text = arg0.name;
    }

    void Update()
    {

    }

    public void GCCollect()
    {
        System.GC.Collect();
    }

    public void UnloadUnusedAssets()
    {
        Resources.UnloadUnusedAssets();
    }

    public void DoCameraFadeOut()
    {
        CameraFade.Instance.CameraFadeAdd();
        CameraFade.Instance.CameraFadeTo(1.0f, 1.0f);
    }

    public void DoCameraFadeIn()
    {
        CameraFade.Instance.CameraFadeAdd();
        CameraFade.Instance.CameraFadeTo(0.0f, 1.0f);
    }
}
