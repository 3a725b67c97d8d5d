/*
 * Static helpers that apply quality choices. The shader helper sets the global maximum shader LOD
 * to 1000, and the shadow helper maps levels 0 to 3 onto a shadow mode and resolution.
 */
using UnityEngine;


public class GameShaders : MonoBehaviour
{
    public static void SetShadersQuality(int quality)
    {
        Shader.globalMaximumLOD = quality == 0 ? 1000 : 1000;
    }
    public static void SetShadowsQuality(int quality)
    {
        // The distance is set for every level; a level outside 0 to 3 changes nothing else.
        QualitySettings.shadowDistance = 100;

        switch (quality)
        {
            case 0:
                QualitySettings.shadows = ShadowQuality.Disable;
                break;


            case 1:
                QualitySettings.shadows = ShadowQuality.HardOnly;
                QualitySettings.shadowResolution = ShadowResolution.Medium;
                break;

            case 2:
                QualitySettings.shadows = ShadowQuality.HardOnly;
                QualitySettings.shadowResolution = ShadowResolution.High;
                break;
            case 3:
                QualitySettings.shadows = ShadowQuality.HardOnly;
                QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                break;
        }
    }
}
