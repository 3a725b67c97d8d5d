/*
 * Waits delay seconds after Start, then loads the scene named by nextScene; a null or empty name
 * leaves the current scene loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;

public class SceneTransitionController : MonoBehaviour
{
    public string nextScene;
    public float delay;

    void Start()
    {
        StartCoroutine(LoadSceneRoutine());
    }

    IEnumerator LoadSceneRoutine()
    {
        yield return new WaitForSeconds(delay);
        if(!string.IsNullOrEmpty(nextScene))
        {
            Debug.Log("greedy - load main scene");
            SceneManager.LoadScene(nextScene);
        }
    }
}
