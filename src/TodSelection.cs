using UnityEngine;

/// <summary>
/// Stores a chosen seconds value as the title screen controller's daySetting.
/// </summary>
public class TodSelection : MonoBehaviour {
    
    public void ChooseTod(int seconds) {
        TitleScreenController.Instance.daySetting = seconds;
    }

}
