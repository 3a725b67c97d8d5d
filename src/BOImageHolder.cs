/*
 * Prepares the local player's livery for sending over the network. The texture is either passed in
 * or loaded from the livery file, converted if its format is unsupported, and then shrunk through
 * the configured target heights until its encoding fits the size limit. Results are left in
 * resizedTex, sendData and sendDataImageType, and onFinish is called in every case.
 * BOImageStreamer reads these fields, so callers should wait for onFinish before streaming.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BusSimulator;
using BusSimulator.Modules;
using UnityEngine;
using VacuumShaders.TextureExtensions;

public class BOImageHolder : MonoBehaviour {
    static public BOImageHolder _Instance;

    static public BOImageHolder Instance {
        get {
            if (_Instance == null) {
                _Instance = FindObjectOfType<BOImageHolder> ();
            }
            return _Instance;
        }
    }

    public Texture2D loadedTex;
    public Texture2D resizedTex;

    /// <summary>
    /// This field is not cleared when a run ends early, so it can still hold bytes from an earlier
    /// run.
    /// </summary>
    public byte[] sendData = null;
    public BusSimulator.Modules.BussidAPI.ImageType sendDataImageType;

    /// <summary>
    /// Formats passed directly to the resizer; any other format is first copied into ARGB32 or
    /// RGB24.
    /// </summary>
    private readonly List<TextureFormat> allowedFormats = new List<TextureFormat> { TextureFormat.RGBA32, TextureFormat.ARGB32, TextureFormat.RGB24, TextureFormat.RGBAFloat, TextureFormat.RGBAHalf };

    void Start () {
        
    }

    void OnDestroy () {
        // resizedTex is created at runtime, so it is destroyed here along with the holder.
        Destroy (resizedTex);
    }

    public void PrepareResizeImage(Texture2D sourceTexture, Action onFinish){
        StartCoroutine(IEPrepareResizeImage(sourceTexture, onFinish));
    }

    public void PrepareResizeImage(Action onFinish){
        StartCoroutine(IEPrepareResizeImage(null, onFinish));
    }

    IEnumerator IEPrepareResizeImage(Texture2D sourceTextureParam, Action onFinish){
        //Unloading unsused stuff to save some runtime memory
        AsyncOperation unloading = null;

        loadedTex = null;
        // Unused assets are unloaded before any new texture work starts, and again before each
        // resize attempt.
        unloading = Resources.UnloadUnusedAssets();
        yield return new WaitUntil(() => unloading.isDone);



        //Destroing the resized before more resizing could happen...
        if(resizedTex != null){
            Destroy(resizedTex);
        }

        //get road car image string path
        string playerBusId = GameController.Instance.player.selectedBusID;
        var liveryModel = GameController.Instance.player.settings.customLivery.GetLivery(playerBusId);

        // With no livery for the selected bus, resizedTex becomes null and onFinish still runs,
        // which signals that an empty image should be sent.
        if(liveryModel == null){
            resizedTex = null;
            //continue to raise event to signal send empty image
            onFinish();
            yield break;
        }
        
        TextureHelper texHelper = new TextureHelper();

        //Only load texture if sourceTexture is not set from outsource
        if(sourceTextureParam == null){
            string liveryFilePath = liveryModel.liveryFile;
            loadedTex = texHelper.LoadTextureFromDisk(liveryFilePath);
        }
        else{
            loadedTex = sourceTextureParam;
        }
        

        if(loadedTex == null){
            onFinish();
            Debug.LogError("texture is null");
            yield break;
        }

        // Textures with alpha become ARGB32 and the rest become RGB24. The source is destroyed
        // afterwards, including a texture the caller passed in.
        if(!allowedFormats.Contains(loadedTex.format)){
            Debug.LogError("Texture can't be compressed with current format:" + loadedTex.format);
            TextureFormat newFormat;
            if(texHelper.CheckHasAlphaByFormat(loadedTex.format)){
                newFormat = TextureFormat.ARGB32;
            }
            else{
                newFormat = TextureFormat.RGB24;
            }

            Texture2D correctedTex = new Texture2D((int)loadedTex.width, (int)loadedTex.height, newFormat, false);
            correctedTex.SetPixels(loadedTex.GetPixels());
            correctedTex.Apply();

            Destroy(loadedTex);

            loadedTex = correctedTex;
        }

        yield return null;




        //Do resizing process in this scope
        int itTargetHeight = 0;
        int idealHeight = 0;
        int targetHeight = loadedTex.height;
        int targetWidth = 0;
        bool isSizeValid = false;
        do{
            Debug.Log("start resizing: " + itTargetHeight);
            unloading = Resources.UnloadUnusedAssets();
            yield return new WaitUntil(() => unloading.isDone);

            // targetHeights needs at least one entry, since index 0 is always read.
            idealHeight = GameController.Instance.database.gameConfig.multiplayer.livery.targetHeights[itTargetHeight];
            // The image is only ever shrunk; if it is already lower than this entry, targetHeight
            // keeps its previous value, which starts as the original height.
            if(loadedTex.height > idealHeight){
                targetHeight = idealHeight;
            }
            
            // Width keeps the aspect ratio; for example, 2048x1024 with a target height of 512
            // gives floor(512 / 1024 * 2048) = 1024.
            targetWidth = (int)Mathf.Floor ((float) targetHeight / loadedTex.height * loadedTex.width);
            

            TextureFormat prevFormat = loadedTex.format;

            Debug.Log("process tex format:" + loadedTex.format);
            TextureResizePro.ResizePro (loadedTex, targetWidth, targetHeight, out resizedTex, false);
            Debug.Log("ouput tex format:" + resizedTex.format);

            //Convert Texture to data
            if(texHelper.CheckHasAlphaByFormat(prevFormat)){
                Debug.Log("sen data jadi PNG");
                sendData = resizedTex.EncodeToPNG();
                sendDataImageType = BussidAPI.ImageType.PNG;
            }
            else{
                Debug.Log("sen data jadi JPG");
                sendData = resizedTex.EncodeToJPG(20);
                sendDataImageType = BussidAPI.ImageType.JPG;
            }

            if(sendData.Length <= GameController.Instance.database.gameConfig.multiplayer.livery.maxSentData){
                isSizeValid = true;
            }

            Debug.Log("Data size was:" + sendData.Length);

            // The loop stops once the data fits maxSentData or every height has been tried; in the
            // second case the last, possibly oversized encoding remains in sendData.
            itTargetHeight++;
        } while(!isSizeValid && itTargetHeight < GameController.Instance.database.gameConfig.multiplayer.livery.targetHeights.Length);
        

        Debug.Log("Resized size:" + targetHeight + "x" + targetWidth);
        unloading = Resources.UnloadUnusedAssets();
        yield return new WaitUntil(() => unloading.isDone);
        onFinish();
    }
}
