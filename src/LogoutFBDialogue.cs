/*
 * Asks for confirmation before a Facebook logout, and only when Facebook is logged in. If it is
 * not, the event's yes callback runs at once. Otherwise the callbacks are stored for the public
 * Yes and No methods. Yes logs out, runs the stored callback and hides the dialogue.
 */
using BusSimulator.BackendController;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class LogoutFBDialogue : MonoBehaviour
{
    public enum LogoutText
    {
        StartGame,
        BeforeLinkFB,
        UnlinkFB,
        LoginWithOtherFB,
        OptionA,
        OptionB
    }

    public GameObject Dialogue;

    [FormerlySerializedAs("NoOption")] [SerializeField]
    private Button NoButon;
    [SerializeField]
    private Button YesButton;
    public Text Text;

    System.Action OnYes;
    System.Action OnNo;
    void Awake()
    {
        EventManager.AddListener<UIEvent.ShowLogoutFBDialogue>(Process);
    }

    void OnDestroy()
    {
        EventManager.RemoveListener<UIEvent.ShowLogoutFBDialogue>(Process);
    }

    void Process(UIEvent.ShowLogoutFBDialogue e)
    {
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            if (Text != null)
            {
                // The enum name itself becomes the text, for example "UnlinkFB".
                Text.text = e.LogoutText.ToString();
            }
            OnYes = e.OnYes;
            OnNo = e.OnNo;
            Dialogue.SetActive(true);
            // Without a no callback, the No button is hidden, leaving only Yes.
            NoButon.gameObject.SetActive(e.OnNo == null ? false : true);
        }
        else
        {
            e.OnYes();
        }
    }

    public void Yes()
    {
        BusSimulator.BackendController.AccountController.Instance.FacebookLogout(true);
        OnYes();
        Dialogue.SetActive(false);
    }

    public void No()
    {
        OnNo?.Invoke();
        Dialogue.SetActive(false);
    }
}
