/*
 * Shows the translated string for languageKey in a TextMeshPro text each time the object is
 * enabled. Refresh waits frame by frame until GameController exists. Parameters given through
 * SetLanguageParam are formatted into the text once and then cleared, so they must be set before
 * the object is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BusSimulator.UI;

public class MultilanguageTMPro : MonoBehaviour
{
    public string languageKey;
    TextMeshProUGUI textComp;

    bool isRefresh;
    string[] valueParams;

    void Awake()
    {
        textComp = GetComponent<TextMeshProUGUI>();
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

        // Clearing the params means a later enable shows the raw translated string with its format
        // placeholders.
        if (valueParams != null) {
            textComp.text = string.Format(textComp.text, valueParams);
            valueParams = null;
        }

    }
}
