/*
 * Keeps a smoothed frame time that Update feeds each frame and OnGUI draws as milliseconds and
 * frames per second at the top left.
 */
using UnityEngine;

public class FPS : MonoBehaviour
{
    float deltaTime = 0.0f;
    public int Fontsize=2;
    public Color TextColor=Color.white;

    void Update()
    {
        // Moves a tenth of the way toward each new frame time, so a single spike fades out over
        // several frames.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;
        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(0, 0, w, h * 2 / 30);
        style.alignment = TextAnchor.UpperLeft;
        // Integer math: the default 2 on a 1080-pixel-high screen gives 1080 * 2 / 30 = 72.
        style.fontSize = h * Fontsize / 30;
        style.normal.textColor = TextColor;
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }
}
