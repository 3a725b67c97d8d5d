/*
 * Puts the text of each LogText event into a UI Text, replacing what was shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogListener : MonoBehaviour {
	public Text Log;
	void Awake () {
		EventManager.AddListener<UIEvent.LogText> (LogText);
	}

	void LogText(UIEvent.LogText e){
		Log.text = e.Log;
	}

	void OnDestroy(){
		EventManager.RemoveListener<UIEvent.LogText> (LogText);
	}

}
