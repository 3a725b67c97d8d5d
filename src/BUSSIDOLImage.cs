/*
 * Holds a player image that can come from a whole texture, a file, a Resources asset, or byte
 * chunks put back together, and exposes the result in finalTex. SetByte fills a buffer sized to
 * totalByte one chunk at a time. When the last chunk arrives, it decodes the buffer into
 * processTex and passes that to SetTexture. SetTexture marks the image complete and, if a listener
 * is attached, hands OnTextureSet the re-encoded bytes and userId. Until decoding succeeds,
 * finalTex shows the default image that Start loads.
 */
using System;
using System.IO;
using UnityEngine;

public class BUSSIDOLImage : MonoBehaviour {
    public string nickname;
    public string userId;

    private byte[] imageData;
    public Texture2D processTex;
    public Texture2D finalTex;

    public delegate void _OnTextureSet(byte[] imageData, string userId);
    public _OnTextureSet OnTextureSet;

    Texture2D defaultImage;
    private TextureHelper _texHelper;
    /// <summary>
    /// Created on first use, so a helper is only built when SetTexture has a listener to encode
    /// for.
    /// </summary>
    private TextureHelper texHelper {
        get {
            if (_texHelper == null) {
                _texHelper = new TextureHelper ();
            }
            return _texHelper;
        }
    }

    private bool isByteComplete = false;
    public bool IsByteComplete {
        get {
            return isByteComplete;
        }
        set {
            isByteComplete = value;
        }
    }

    // Use this for initialization
    void Start () {
        defaultImage = Resources.Load("MultiplayerModules/emptyimage") as Texture2D;
    }
    
    // Update is called once per frame
    void Update () {
		
	}

    public void SetTexture(Texture2D texture){      
        finalTex = texture;
        
        // Image is already set
        isByteComplete = true;

        if (OnTextureSet != null) {

            // Formats with alpha are encoded as PNG because JPG would drop transparency.
            if (texHelper.CheckHasAlphaByFormat (texture.format)) {
                OnTextureSet(texture.EncodeToPNG(), userId);	
            } else {
                OnTextureSet(texture.EncodeToJPG(), userId);	
            }

        }
    }

    public void LoadTexture(string filePath){
        byte[] imageData = null;

        if (File.Exists(filePath)) {
            imageData = File.ReadAllBytes(filePath);
            // The 2x2 size is only a starting point; LoadImage resizes the texture to the decoded
            // image.
            finalTex = new Texture2D(2, 2);
            finalTex.LoadImage(imageData);
        } else {
            Debug.LogError("Load texture failed.file [" + filePath + "] doesn't exist");
        }
    }

    public void LoadTextureFromResources(string resourcePath) {
        Texture2D texture = Resources.Load(resourcePath) as Texture2D;

        finalTex = texture;
    }

    void OnDestroy(){
        Destroy(processTex);
        Resources.UnloadUnusedAssets();
    }

    public void SetByte (byte[] package, int startByte, int endByte, int totalByte, Action onSetByteCompleted = null) {
        // A new total size reallocates the buffer and discards earlier chunks; a repeated total
        // keeps filling the same buffer.
        if(imageData == null || imageData.Length != totalByte){
            imageData = new byte[totalByte];
        }
        
        // Each package holds its chunk from index 0. For example, startByte 1000 and endByte 1500
        // copy 500 bytes into positions 1000 to 1499.
        Buffer.BlockCopy(package, 0, imageData, startByte, endByte - startByte);

        // Completion is judged only by this chunk's end reaching totalByte, so the final chunk
        // must arrive last.
        if (endByte >= totalByte) {
            processTex = new Texture2D(2, 2);
            bool isLoadSuccess = processTex.LoadImage(imageData);

            if (isLoadSuccess) {
                Debug.Log("livery data loaded");
                SetTexture(processTex);
                finalTex = processTex;
                isByteComplete = true;

                if(onSetByteCompleted != null){
                    onSetByteCompleted();
                }
            } else {
                Destroy(processTex);
                finalTex = defaultImage;
                isByteComplete = false;
            }
        }else{
            finalTex = defaultImage;
            isByteComplete = false;
        }
    }
}
