using System;
using UnityEngine;

/// <summary>
/// A file-browser shortcut folder for one app: name is its ExternalLink name and the folder's
/// name on external storage; folder is the shortcut shown when that app is installed.
/// </summary>
[Serializable]
public class AppBasedFolder
{
    public string name;
    public GameObject folder;
}
