/*
 * Shows a captured screenshot while the game is paused, fading a full-screen blocker from opaque
 * to transparent over two seconds. SetUpdate(true) makes the tween run on unscaled time, so it
 * progresses even while the game is paused. Disabling restores the opaque blocker and the HUD and
 * resumes play, so the next enable fades in again.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ScreenshotMenu : MonoBehaviour
{

    public Texture2D texture { get; set; }
    public Image blocker;
    public Image screenshot;

    void OnEnable()
    {
        GameController.Instance.GameState = BusSimulator.Modules.GameState.ON_PAUSED;
        if (texture != null)
        {
            screenshot.sprite = GameController.Instance.uiController.SpriteFromTex2D(texture);
        }
        FadeOut();
    }

    private void FadeOut()
    {
        DOTween.To(setAlpha, 1.0f, 0.0f, 2.0f)
            .SetUpdate(true)
            .OnComplete(HideBlocker);
    }

    private void HideBlocker()
    {
        blocker.gameObject.SetActive(false);
    }

    private void setAlpha(float newAlpha)
    {
        blocker.color = new Color(blocker.color.r, blocker.color.g, blocker.color.b, newAlpha);
    }

    void OnDisable()
    {
        GameController.Instance.uiController.DisplayHUDDashboard(true);
        blocker.gameObject.SetActive(true);
        blocker.color = new Color(blocker.color.r, blocker.color.g, blocker.color.b, 1);
        GameController.Instance.GameState = BusSimulator.Modules.GameState.ON_GOING;
    }

    /// <summary>
    /// Shares the captured texture through the Android share sheet, together with a fixed caption.
    /// </summary>
    public void OnShareScreenshot()
    {
        DeadMosquito.AndroidGoodies.AGShare.ShareTextWithImage("bussid_screenshot", "come and join BUSSID",
            texture, true, "Share via...");
    }

}
