/*
 * Test harness for BussidAPI. Ticking DoDownloadImage or DoUpload in the Inspector fires one Get
 * or Upload on the next frame, using the ticket, id and file path entered there, and then clears
 * the flag.
 */
using BusSimulator.Modules;
using UnityEngine;
using UnityEngine.UI;

public class BussidAPITest : MonoBehaviour
{
    public BussidAPI bussidAPI;
    public string PlayfabTicket;
    public string PlayfabID;
    public Image image;
    TextureHelper textureHelper;

    [Header("Test Download")]
    public bool DoDownloadImage;

    [Header("Test Send")]
    public string filePath;
    public TextureEncodeType textureEncodeType;
    public bool DoUpload;

    public enum TextureEncodeType
    {
        PNG,
        JPEG
    }

    void Start()
    {
        textureHelper = new TextureHelper();
    }

    void Update()
    {
        if (DoDownloadImage)
        {
            DoDownloadImage = false;
            BussidAPI.GetRequest getRequest = new BussidAPI.GetRequest();
            getRequest.playfabId = PlayfabID;
            bussidAPI.Get(getRequest, (result) => {
                // Wraps the whole downloaded texture in a sprite with a bottom-left pivot
                // (Vector2.zero) so the UI Image can show it.
                image.sprite = Sprite.Create(result.image, new Rect(0f, 0f, result.image.width, result.image.height), Vector2.zero);
            }, () => {
                Debug.LogError("ERROR");                
            });
        }
        if (DoUpload)
        {
            DoUpload = false;            
            BussidAPI.UploadRequest uploadRequest = new BussidAPI.UploadRequest();
            uploadRequest.session = PlayfabTicket;
            Texture2D texture = null;
            // The image is loaded from disk through TextureHelper, then re-encoded as PNG or JPEG
            // according to textureEncodeType before upload.
            texture = textureHelper.LoadTextureFromDisk(filePath);
            if(textureEncodeType == TextureEncodeType.PNG)
            {
                uploadRequest.file = texture.EncodeToPNG();
                Debug.Log("Encoded to PNG");
            } else if(textureEncodeType == TextureEncodeType.JPEG)
            {
                uploadRequest.file = texture.EncodeToJPG();
                Debug.Log("Encoded to JPG");
            }
            bussidAPI.Upload(uploadRequest, (response) => {
                Debug.Log("Finish");
            }, () => {
                Debug.Log("Error");
            });
        }
    }
}
