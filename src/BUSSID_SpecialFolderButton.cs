using UnityEngine;

/// <summary>
/// Shortcut button of the file browser that opens a fixed folder; customPath is that folder,
/// set by GarageSubMenu when the app owning it is installed.
/// </summary>
public class BUSSID_SpecialFolderButton : MonoBehaviour
{
    public string customPath;
}
