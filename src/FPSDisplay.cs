/*
 * Draws two frame-rate readouts with IMGUI: a frame count per half second, doubled and drawn with
 * a one-pixel shadow, and a smoothed frame time with the fps it implies.
 */
using UnityEngine;
using System.Collections;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;
    int fps;
    string fpsText = "FPS: ---";

    IEnumerator Start()
    {
        WaitForSeconds interval = new WaitForSeconds(0.5f);
        while (true)
        {
            yield return interval;
            // 30 frames in the half second give "FPS: 60".
            fpsText = "FPS: " + fps * 2;
            fps = 0;
        }
    }

    void Update()
    {
        // A moving average that takes a tenth of each new frame's difference, so one slow frame
        // shifts it only slightly.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        fps++;
    }

    void OnGUI()
    {
        Rect nRect = new Rect(10, 20, 200, 25);
        Color previousColor = GUI.color;
        GUI.color = Color.black;
        GUI.Label(nRect, fpsText);
        nRect.x--;
        nRect.y--;
        GUI.color = Color.white;
        GUI.Label(nRect, fpsText);
        GUI.color = previousColor;

        int w = Screen.width, h = Screen.height;
        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        // The font size is 2% of screen height, rounded down: a height of 1080 gives 21.
        style.fontSize = h * 2 / 100;
        style.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);
        float msec = deltaTime * 1000.0f;
        float currentFps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, currentFps);
        GUI.Label(rect, text, style);
    }
}
