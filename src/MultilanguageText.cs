/*
 * Shows the translated string for languageKey in a legacy UI Text each time the object is enabled,
 * waiting first for GameController to exist. Parameters from SetLanguageParam are formatted into
 * the text once and then dropped, so set them before enabling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.UI;

public class MultilanguageText : MonoBehaviour
{
    public string languageKey;
    Text textComp;

    bool isRefresh;
    string[] valueParams;

    void Awake()
    {
        textComp = GetComponent<Text>();
    }

    void OnEnable()
    {
        StartCoroutine(Refresh());
    }

    public void SetLanguageParam(string[] value) {
        valueParams = value;
    }

    public IEnumerator Refresh()
    {
        while (GameController.Instance == null) {
            yield return null;
        }

        //start refresh text from language
        if (textComp != null) {
            textComp.text = GameController.Instance.GetLanguage(languageKey);
        }

        // For example, a translation "Level {0}" with params {"3"} becomes "Level 3".
        if (valueParams != null) {
            textComp.text = string.Format(textComp.text, valueParams);
            valueParams = null;
        }
    }
}
