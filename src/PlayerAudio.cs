/*
 * Keeps audio clips in a dictionary keyed by integer index. Clips load synchronously from
 * Resources or asynchronously from a local file, through a coroutine started on GameController.
 * Each completed load ends in SetAudio, which stores the clip and then runs the optional callback.
 * A disk load with an empty path ends without storing anything or calling back.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Collections;

public class PlayerAudio
{
	private Dictionary<int, AudioClip> _audiosByIndex = new Dictionary<int, AudioClip> ();

	public PlayerAudio ()
	{

	}

	public void SetAudio (int index, AudioClip clip, Action onComplete = null)
	{
		// Assignment overwrites any earlier clip at the same index, and a null clip is stored as
		// well.
		_audiosByIndex [index] = clip; 
		if (onComplete != null)
			onComplete (); 
	}

	public AudioClip GetAudioClip (int key)
	{
		AudioClip audioClip; 
		if (_audiosByIndex.TryGetValue (key, out audioClip))
			return audioClip;  
		else
			return null; 
	}

	public void RemoveAudioClip (int key)
	{
		if (_audiosByIndex.ContainsKey (key))
			_audiosByIndex.Remove (key);
	}


	public enum FileSource
	{
		DISK,
		RESOURCE
	}

	public void LoadAudio (int index, string path, FileSource source, Action onComplete = null)
	{
		if (source == FileSource.DISK) {
			GameController.Instance.StartChildCoroutine (LoadFileFromDisk (index, path, onComplete));
		} else if (source == FileSource.RESOURCE) {
			var clip = Resources.Load (path) as AudioClip;
			SetAudio (index, clip, onComplete);  
		}
		// For disk loads this runs right after the coroutine starts, before the file has finished
		// loading.
		Resources.UnloadUnusedAssets ();
	}

	public void LoadAudioTemp (string path, Action<WWW> fileLoaded)
	{
		GameController.Instance.StartChildCoroutine (LoadFileFromDisk (path, fileLoaded)); 
	}

	private IEnumerator LoadFileFromDisk (string filePath, Action<WWW> fileLoaded)
	{
		if (!string.IsNullOrEmpty (filePath)) {
			var www = new WWW ("file:///" + filePath);
			yield return www;  
			if (fileLoaded != null)
				fileLoaded (www); 
		}
	}

	private IEnumerator LoadFileFromDisk (int index, string filePath, Action onComplete = null)
	{
		// Disk source:
		if (!string.IsNullOrEmpty (filePath)) {
			var www = new WWW ("file:///" + filePath);
			yield return www;
			// Any WWW error stores null, so GetAudioClip returns null for a failed load just as
			// for a missing index.
			AudioClip clip = string.IsNullOrEmpty (www.error) ? www.GetAudioClip () : null;
			SetAudio (index, clip, onComplete); 

		}
	}

	private bool AudioExist (int index)
	{
		AudioClip audioClip; 
		if (_audiosByIndex.TryGetValue (index, out audioClip))
			return true; 
		else
			return false;
	}

}
