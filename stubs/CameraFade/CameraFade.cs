// Stand-in for the CameraFade screen-fade singleton: an overlay whose alpha moves to a target over engine frames.
using System;
using UnityEngine;

public class CameraFade : MonoBehaviour
{
    static CameraFade instance;

    float startAlpha;
    float targetAlpha;
    float fadeTime;
    float elapsed;
    bool fading;
    bool ignoreTimeScale;
    Action onUpdate;
    Action onComplete;

    /// <summary>The singleton, made on first use on an object kept across scene loads.</summary>
    public static CameraFade Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("CameraFade");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<CameraFade>();
            }
            return instance;
        }
    }

    /// <summary>The overlay object while one exists (from CameraFadeAdd until CameraFadeDestroy).</summary>
    public GameObject CameraFadeObj { get; private set; }

    /// <summary>Stand-in only: the overlay's texture (null: plain black) and its current alpha.</summary>
    public Texture2D Texture { get; private set; }
    public float Alpha { get; private set; }

    /// <summary>Adds the black overlay, or keeps the one that is there.</summary>
    public void CameraFadeAdd()
    {
        CameraFadeAdd(null);
    }

    public void CameraFadeAdd(Texture2D texture)
    {
        if (CameraFadeObj == null)
        {
            CameraFadeObj = new GameObject("CameraFadeOverlay");
            CameraFadeObj.transform.SetParent(transform);
            Alpha = 0f;
        }
        Texture = texture;
    }

    /// <summary>
    /// Moves the overlay's alpha to the target over time seconds (real time with ignoreTimeScale);
    /// onBegin runs now, onUpdate each frame of the fade, onComplete once the target is reached.
    /// A new fade replaces a running one.
    /// </summary>
    public void CameraFadeTo(float alpha, float time, Action onBegin = null, Action onComplete = null,
        Action onUpdate = null, bool ignoreTimeScale = false)
    {
        if (CameraFadeObj == null)
            CameraFadeAdd();
        startAlpha = Alpha;
        targetAlpha = alpha;
        fadeTime = time;
        elapsed = 0f;
        this.ignoreTimeScale = ignoreTimeScale;
        this.onUpdate = onUpdate;
        this.onComplete = onComplete;
        fading = true;
        onBegin?.Invoke();
    }

    /// <summary>Removes the overlay and stops any fade.</summary>
    public void CameraFadeDestroy()
    {
        fading = false;
        if (CameraFadeObj != null)
            Destroy(CameraFadeObj);
        CameraFadeObj = null;
        Alpha = 0f;
    }

    void Update()
    {
        if (!fading)
            return;
        elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float t = elapsed >= fadeTime - 1e-5f ? 1f : elapsed / fadeTime;
        Alpha = startAlpha + (targetAlpha - startAlpha) * t;
        onUpdate?.Invoke();
        if (t < 1f)
            return;
        fading = false;
        Action done = onComplete;
        onComplete = null;
        done?.Invoke();
    }
}
