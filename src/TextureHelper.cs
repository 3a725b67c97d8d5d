using System.IO;
using UnityEngine;

/// <summary>
/// Texture file helpers for liveries.
/// </summary>
public class TextureHelper
{
    /// <summary>
    /// Reads a PNG or JPG file. Returns null when the file is missing or is not an image.
    /// </summary>
    public Texture2D LoadTextureFromDisk(string filePath)
    {
        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
        {
            return null;
        }
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(filePath)))
        {
            Object.Destroy(texture);
            return null;
        }
        return texture;
    }

    /// <summary>
    /// True for formats with an alpha channel, e.g. a PNG loads as ARGB32 and a JPG as RGB24.
    /// </summary>
    public bool CheckHasAlphaByFormat(TextureFormat format)
    {
        switch (format)
        {
            case TextureFormat.ARGB32:
            case TextureFormat.RGBA32:
            case TextureFormat.RGBAHalf:
            case TextureFormat.RGBAFloat:
                return true;
            default:
                return false;
        }
    }
}
