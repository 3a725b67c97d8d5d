/*
 * Keeps a UI image showing the player's profile picture. On enable, and on every LoadUI event, it
 * uses the picture cached in AccountController. When no picture is cached but the player is
 * connected with Facebook, it loads ProfilePicture.png from persistent storage, builds a sprite
 * and caches it back. A SetProfilePictureFromFB event replaces the image directly, falling back to
 * DefaultPhoto when the event has no picture. The event listeners exist only while the component
 * is enabled.
 */
using System.IO;
using BusSimulator.BackendController;
using UnityEngine;
using UnityEngine.UI;

public class DisplayPicture : MonoBehaviour
{
    public Image DisplayPhoto;
    public Sprite DefaultPhoto;

    private void SetDisplayPicture(Sprite sprite)
    {
        DisplayPhoto.sprite = sprite;
    }

    private void SetDisplayPicture(UIEvent.SetProfilePictureFromFB e)
    {
        if(e.Picture != null)
        {
            // Builds a new sprite over the whole texture with a centred pivot, instead of reusing
            // the event's sprite.
            DisplayPhoto.sprite = Sprite.Create(e.Picture.texture, new Rect(0.0f, 0.0f, e.Picture.texture.width, e.Picture.texture.height), new Vector2(0.5f, 0.5f));
        }
        else
        {
            DisplayPhoto.sprite = DefaultPhoto;
        }
    }

    private void CheckProfilePicture()
    {
        // Uses the cached picture only when Facebook user info is also present.
        if (AccountController.Instance.FacebookUserInfo != null && AccountController.Instance.ProfilePicture != null)
        {
            SetDisplayPicture(AccountController.Instance.ProfilePicture);
        }
        else if (AccountController.Instance.isConnectedWithFB())
        {
            var filePath = Application.persistentDataPath + "/ProfilePicture.png";
            if (File.Exists(filePath))
            {
                byte[] fileData = File.ReadAllBytes(filePath);
                // The size is a placeholder; LoadImage resizes the texture to the decoded image.
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(fileData);
                var sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                SetDisplayPicture(sprite);
                AccountController.Instance.ProfilePicture = sprite;
            }
        }
    }
    void OnEnable()
    {
        EventManager.AddListener<UIEvent.SetProfilePictureFromFB>(SetDisplayPicture);
        EventManager.AddListener<UIEvent.LoadUI>(SetUIListener);
        CheckProfilePicture();
    }

    void OnDisable()
    {
        EventManager.RemoveListener<UIEvent.SetProfilePictureFromFB>(SetDisplayPicture);
        EventManager.RemoveListener<UIEvent.LoadUI>(SetUIListener);
    }

    private void SetUIListener(UIEvent.LoadUI e)
    {
        CheckProfilePicture();
    }
}
