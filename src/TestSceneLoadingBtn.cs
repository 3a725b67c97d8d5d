/*
 * Sets the child Text to this GameObject's name and makes the child Button load the scene whose
 * name matches that text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class TestSceneLoadingBtn : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        Text txt = GetComponentInChildren<Text>();
        txt.text = gameObject.name;

        Button btn = GetComponentInChildren<Button>();
        btn.onClick.AddListener(()=> 
        {
            SceneManager.LoadScene(txt.text);
        });
    }	
}
