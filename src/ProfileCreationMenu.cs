/*
 * Holds a confirm button and name input, and each time it is enabled it raises a display-header UI
 * event with both flags false.
 */
using BusSimulator.Core;
using UnityEngine;
using UnityEngine.UI;

public class ProfileCreationMenu : MonoBehaviour
{
    public Button confirmButton;
    public InputField nameInput;
    private void OnEnable()
    {
        EventManager.TriggerEvent(new UIEvent.ShowDisplayHeader(false, false));
    }
    public void CreateNewProfile()
    {
        
    }

    /// <summary>
    /// Called when pressing login with Facebook
    /// </summary>
    public void LoginWithFacebook()
    {

    }
}
