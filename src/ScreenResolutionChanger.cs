/*
 * Fills a dropdown with the preset screen resolutions plus the current screen size and selects the
 * current one. Choosing an entry switches to that size in fullscreen. On first run the screen size
 * is saved to PlayerPrefs as the native size, and each change sets the camera aspect from that
 * saved size.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScreenResolutionChanger : MonoBehaviour
{
    [SerializeField]
    private Dropdown screenResolutionsDropdown;

    public List<ScreenResolution> screenResolutions = new List<ScreenResolution>();

    // Start is called before the first frame update
    void Start()
    {
        List<Dropdown.OptionData> Resolutions = new List<Dropdown.OptionData>();

        int Current = 0;
        // GetFloat returns 0 for a missing key, so the first run stores the size the game started
        // at.
        if (PlayerPrefs.GetFloat("NativeWidth") == 0 || PlayerPrefs.GetFloat("NativeHeight") == 0)
        {
            PlayerPrefs.SetFloat("NativeWidth", Screen.width);
            PlayerPrefs.SetFloat("NativeHeight", Screen.height);
        }

        bool containsCustomResolution = false;
        int index = 0;
        // The search stops at the first preset matching the current size, leaving index on that
        // entry.
        while (!containsCustomResolution && index < screenResolutions.Count)
        {
            ScreenResolution a = screenResolutions[index];
            if (a.width == Screen.width && a.height == Screen.height)
            {
                containsCustomResolution = true;
            }
            else
            {
                index++;
            }
        }

        if (!containsCustomResolution)
        {
            // The current size is added when no preset matches, and it becomes the last, selected
            // entry. The list is changed in place, so a second Start would also find it.
            screenResolutions.Add(new ScreenResolution { width = Screen.width, height = Screen.height });
            Current = screenResolutions.Count - 1;
        }
        else {
            Current = index;
        }

        foreach (ScreenResolution item in screenResolutions)
        {
            var option = new Dropdown.OptionData();
            option.text = item.width + "x" + item.height;
            
            Resolutions.Add(option);
        }

        screenResolutionsDropdown.ClearOptions();
        screenResolutionsDropdown.AddOptions(Resolutions);

        // The value is set before the listener is added, so the first selection does not call
        // SetResolution.
        screenResolutionsDropdown.value = Current;
        screenResolutionsDropdown.onValueChanged.AddListener(OnScreenResolutionsDropdownChanged);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnScreenResolutionsDropdownChanged(int index)
    {
        ScreenResolution res = screenResolutions[index];
        Screen.SetResolution(res.width, res.height, true);

        // The aspect comes from the saved native size, not the chosen one. A native 1920x1080
        // keeps 1.777... even after switching to 1280x1024.
        Camera.main.aspect = PlayerPrefs.GetFloat("NativeWidth") / PlayerPrefs.GetFloat("NativeHeight");
        Debug.Log("Changed");
    }

    [System.Serializable]
    public struct ScreenResolution {
        public int width;
        public int height;
    }
}
