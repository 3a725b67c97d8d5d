/*
 * Puts livery textures on a bus: the body material at liveryIndex and each door's livery slot get
 * the texture as _MainTex. Glass slots get it as _DecalTex with decalGlassColor when its format
 * has alpha, otherwise no decal and plainGlassColor. CurrentTexture holds the default that
 * RevertTexture reapplies, while ShownTexture holds the one on display. Each setter destroys the
 * texture it replaces unless that texture is still held elsewhere. Setting DoCloneMaterials makes
 * Update run CloneMaterials, whose copies are tracked so OnDestroy can destroy them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BusSimulator.Core;

public class BusTexture : MonoBehaviour
{
    public Texture2D ShownTexture;
    public Color plainGlassColor;
    public Color decalGlassColor;
    /// <summary>
    /// Once set, CloneMaterials returns at once; nothing here resets it, so cloning happens at most
    /// once per component.
    /// </summary>
    private bool cloned = false;

    /// <summary>
    /// A door renderer and two slots in its material array. A negative index makes SetLiveryTexture
    /// and ClearLiveryTexture skip that slot.
    /// </summary>
    [System.Serializable]
    public class MaterialConfig
    {
        public int materialIndex;
        public int glassIndex;
        public Renderer renderer;
    }

    [Header("Door")]
    public MaterialConfig[] doors;
    public Texture2D CurrentTexture { get; set; }

    public bool DoCloneMaterials;

    /// <summary>
    /// Material slots on this object's renderer; a slot at or past the material count is skipped.
    /// </summary>
    [Header("Body")]
    public int liveryIndex = 4;
    public int glassIndex = 5;

    private TextureHelper texHelper = new TextureHelper();

    private List<Material> clonedMaterials = new List<Material>();

    public void Update()
    {
        // The flag is cleared before cloning, so each request triggers one call.
        if (DoCloneMaterials)
        {
            DoCloneMaterials = false;
            CloneMaterials();
        }
    }

    void OnDestroy()
    {
        DeleteClonedMaterials();
    }

    /// <summary>
    /// Destroys every tracked copy, then empties the list so they aren't destroyed twice.
    /// </summary>
    private void DeleteClonedMaterials()
    {
        for (int i = 0; i < clonedMaterials.Count; ++i)
        {
            Destroy(clonedMaterials[i]);
        }
        clonedMaterials.Clear();
    }

    /// <summary>
    /// Builds new Materials from the shared body livery material and each door's livery and glass
    /// materials, adding every one to clonedMaterials for later destruction.
    /// </summary>
    public void CloneMaterials()
    {
        if (cloned)
        {
            return;
        }
        cloned = true;

        DeleteClonedMaterials();

        Renderer renderer = GetComponent<Renderer>();

        //body
        if (liveryIndex < renderer.materials.Length)
        {
            renderer.materials[liveryIndex] = new Material(renderer.sharedMaterials[liveryIndex]);
            clonedMaterials.Add(renderer.materials[liveryIndex]);
        }

        //doors
        for (int i = 0; i < doors.Length; ++i)
        {
            //Materials
            int materialIndex = doors[i].materialIndex;
            if (materialIndex >= 0
                && materialIndex < doors[i].renderer.materials.Length
                && doors[i] != null
                && doors[i].renderer != null
                && doors[i].renderer.materials[materialIndex] != null)
            {
                // create a copy of the material not extance 
                doors[i].renderer.materials[materialIndex] = new Material(doors[i].renderer.sharedMaterials[materialIndex]);
                clonedMaterials.Add(doors[i].renderer.materials[materialIndex]);
            }

            //Glass
            int glassIndex = doors[i].glassIndex;
            if (glassIndex >= 0 &&
                glassIndex < doors[i].renderer.materials.Length &&
                doors[i] != null && doors[i].renderer != null &&
                doors[i].renderer.materials[glassIndex] != null)
            {
                doors[i].renderer.materials[glassIndex] = new Material(doors[i].renderer.sharedMaterials[glassIndex]);
                clonedMaterials.Add(doors[i].renderer.materials[glassIndex]);
            }
        }
    }

    /// <summary>
    /// A null texture only logs. The old ShownTexture is destroyed unless it is CurrentTexture,
    /// kept for RevertTexture, or the texture being applied. Body and glass use sharedMaterials, so
    /// every renderer sharing those materials changes too.
    /// </summary>
    public void SetLiveryTexture(Texture2D texture)
    {
        if (texture != null)
        {
            if (this.ShownTexture != null && this.ShownTexture != this.CurrentTexture && this.ShownTexture != texture)
            {
                Destroy(this.ShownTexture);
            }
            this.ShownTexture = texture;
            // Alpha is judged from the texture format alone, not from its pixels.
            bool textureHasAlpha = texHelper.CheckHasAlphaByFormat(texture.format);
            //glass
            if (glassIndex < GetComponent<Renderer>().sharedMaterials.Length)
            {
                Material glassMaterial = GetComponent<Renderer>().sharedMaterials[glassIndex];
                if (textureHasAlpha)
                {
                    glassMaterial.SetTexture("_DecalTex", texture);
                    glassMaterial.SetColor("_Color", decalGlassColor);
                }
                else
                {
                    glassMaterial.SetTexture("_DecalTex", null);
                    glassMaterial.SetColor("_Color", plainGlassColor);
                }
            }

            // body
            if (liveryIndex < GetComponent<Renderer>().sharedMaterials.Length)
            {
                Material liveryMaterial = GetComponent<Renderer>().sharedMaterials[liveryIndex];
                liveryMaterial.SetTexture("_MainTex", texture);
            }

            // For On the fly loading
            for (int i = 0; i < doors.Length; ++i)
            {
                int matIndex = doors[i].materialIndex;
                int glassMatIndex = doors[i].glassIndex;
                if (matIndex >= 0 && matIndex < doors[i].renderer.materials.Length)
                {
                    doors[i].renderer.materials[matIndex].SetTexture("_MainTex", texture);
                }
                if (textureHasAlpha)
                {
                    if (glassMatIndex >= 0)
                    {
                        doors[i].renderer.materials[glassMatIndex].SetTexture("_DecalTex", texture);
                        doors[i].renderer.materials[glassMatIndex].SetColor("_Color", decalGlassColor);
                    }
                }
                else
                {
                    if (glassMatIndex >= 0)
                    {
                        doors[i].renderer.materials[glassMatIndex].SetTexture("_DecalTex", null);
                        doors[i].renderer.materials[glassMatIndex].SetColor("_Color", plainGlassColor);
                    }
                }

            }

        }
        else
        {
            Debug.Log("livery texture null");
        }
    }

    /// <summary>
    /// Coroutine: clears every texture slot and resets door glass to plainGlassColor. It then
    /// destroys ShownTexture and yields until Unity's null check reports it destroyed; if it was
    /// already null, the wait ends at once.
    /// </summary>
    public IEnumerator ClearLiveryTexture()
    {
        //Glass
        if (glassIndex < GetComponent<Renderer>().materials.Length)
        {

            Material glassMat = GetComponent<Renderer>().materials[glassIndex];
            glassMat.SetTexture("_DecalTex", null);
        }
        // Body ex.Livery
        if (liveryIndex < GetComponent<Renderer>().materials.Length)
        {
            Material liveryMat = GetComponent<Renderer>().materials[liveryIndex];
            liveryMat.SetTexture("_MainTex", null);
        }

        // For On the fly loading
        for (int i = 0; i < doors.Length; ++i)
        {
            int matIndex = doors[i].materialIndex;
            int glassMatIndex = doors[i].glassIndex;
            if (matIndex >= 0 && matIndex < doors[i].renderer.materials.Length)
            {
                doors[i].renderer.materials[matIndex].SetTexture("_MainTex", null);
            }
            if (glassMatIndex >= 0)
            {
                doors[i].renderer.materials[glassMatIndex].SetTexture("_DecalTex", null);
                doors[i].renderer.materials[glassMatIndex].SetColor("_Color", plainGlassColor);
            }
        }
        Debug.Log("Clear livery texture:" + ShownTexture);
        Destroy(ShownTexture);
        yield return new WaitWhile(() => ShownTexture != null);
        ShownTexture = null;
    }

    /// <summary>
    /// liveryIndex must be inside the shared material array; unlike the other methods, this one
    /// doesn't check the bound.
    /// </summary>
    public Texture GetLiveryTexture()
    {
        Material liveryMaterial = GetComponent<Renderer>().sharedMaterials[this.liveryIndex];
        //enable keyword to avoid null, even on empty material property.
        liveryMaterial.EnableKeyword("_MainTex");
        Texture texture = liveryMaterial.mainTexture;
        return texture;
    }

    /// <summary>
    /// Reapplies the default; with a null CurrentTexture it only logs.
    /// </summary>
    public void RevertTexture()
    {
        SetLiveryTexture(this.CurrentTexture);
    }

    /// <summary>
    /// Null is ignored. A different texture replaces the default and destroys the previous one.
    /// </summary>
    public void SetDefaultTexture(Texture2D texture)
    {
        if (texture != null)
        {
            if (this.CurrentTexture != texture)
            {
                Destroy(this.CurrentTexture);
            }
            this.CurrentTexture = texture;
        }
    }
}
