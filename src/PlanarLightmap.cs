using System.Linq;
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class PlanarLightmap : MonoBehaviour
{
    // external orthographic camera rendering into a target texture
    public Camera plCamera;

    // layers of the objects to be excluded from bounds evaluation
    public LayerMask excludeLayers;

    // global intensity of the planar lightmap in shaders
    public static void SetLightsIntensity(float intensity)
    {
        Shader.SetGlobalFloat("_PL_INTENSITY", intensity);
    }

    IEnumerator Start()
    {
        // wait next frame before disabling to
        // allow objects initialization cycle
        if (Application.isPlaying)
        {
            // Only in play mode; in the editor, Update keeps publishing the buffer.
            yield return null;

            plCamera.enabled = false;
            enabled = false;
        }
    }

    public void EncapsulateScene()
    {
        // find all objects currently present in scene
        Renderer[] renderers = FindObjectsOfType<Renderer>();

        // exclude masked layers from bounds evaluation
        renderers = renderers.Where(r => !MaskContains(excludeLayers, r.gameObject.layer)).ToArray();

        // make sure there are renderers to evaluate
        if (renderers.Length > 0)
        {
            // Seed from the first renderer so the bounds do not also enclose the world origin.
            Bounds bounds = renderers[0].bounds;

            // encapsulate all renderer bounds
            for (int i = 1; i < renderers.Length; i++)
                bounds.Encapsulate(renderers[i].bounds);

            // move to the scene center
            transform.position = bounds.center;

            // evaluate orthographic size and depth
            plCamera.orthographicSize = Mathf.Max(bounds.extents.x, bounds.extents.z);
            // The camera sits at the bounds center, so a negative near plane lets it capture
            // geometry both above and below its own height.
            plCamera.farClipPlane = bounds.extents.y;
            plCamera.nearClipPlane = -bounds.extents.y;
        }
    }

    /// <summary>
    /// True only when the layer's bit is set. Layer 8, for example, tests bit 256.
    /// </summary>
    static bool MaskContains(LayerMask mask, int layer)
    {
        // checks if given layer is present in the mask
        return mask == (mask | (1 << layer));
    }

    public void SwitchToNight()
    {
        // override ambient light
        RenderSettings.ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);

        // intensity from 0 (off) to 1 (on)
        SetLightsIntensity(1);
    }

    public void SwitchToDay()
    {
        // override ambient light
        RenderSettings.ambientLight = new Color(0.8f, 0.8f, 0.8f, 1f);

        // intensity from 0 (off) to 1 (on)
        SetLightsIntensity(0);
    }

    void Update()
    {
        // valid camera sources
        if (plCamera != null && plCamera.targetTexture != null)
        {
            // parameters evaluation
            Vector3 cameraPosition = plCamera.transform.position;

            Vector4 parameters = Vector4.zero;
            // orthographicSize is half the view height, so double it for the full width.
            float cameraSize = plCamera.orthographicSize * 2f;

            // center position xz
            // camera to texcoord transform
            parameters.x = cameraPosition.x / cameraSize - 0.5f;
            // Camera position over full view width, shifted by half. Example: x = 10 with
            // orthographicSize 5 gives 10 / 10 - 0.5 = 0.5.
            parameters.z = cameraPosition.z / cameraSize - 0.5f;

            // camera size
            parameters.w = cameraSize;

            // shader parameters
            Shader.SetGlobalTexture("_PL_BUFFER", plCamera.targetTexture);
            Shader.SetGlobalVector("_PL_PARAMS", parameters);
        }
    }
}
