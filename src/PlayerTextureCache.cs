using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Livery textures kept by key, so a livery is read from disk or Resources only once. Loading
/// does not store; SetCache does.
/// </summary>
public class PlayerTextureCache
{
    public enum TexSourceType
    {
        DISK,
        RESOURCE
    }

    private readonly Dictionary<string, Texture2D> _cache = new Dictionary<string, Texture2D>();
    private readonly TextureHelper _texHelper = new TextureHelper();

    /// <summary>
    /// Gives the texture cached under key, or else loads path from the source. tex is null when
    /// neither has it.
    /// </summary>
    public void LoadTexture(string path, string key, out Texture2D tex, TexSourceType sourceType)
    {
        if (key != null && _cache.TryGetValue(key, out tex) && tex != null)
        {
            return;
        }
        tex = sourceType == TexSourceType.DISK
            ? _texHelper.LoadTextureFromDisk(path)
            : Resources.Load<Texture2D>(path);
    }

    /// <summary>
    /// A null texture is not stored.
    /// </summary>
    public void SetCache(string key, Texture2D tex)
    {
        if (key != null && tex != null)
        {
            _cache[key] = tex;
        }
    }

    public void ClearCache()
    {
        _cache.Clear();
    }
}
