/*
 * Takes a screenshot when the screenshot key is released. It hides the HUD dashboard, waits for
 * the frame to finish rendering, copies the screen into a texture, then plays a white flash and
 * the shutter sound. After the sound it saves the image to the gallery and raises a
 * ScreenshotTaken event. The class is not a MonoBehaviour, so its coroutine runs on
 * GameController. isHUDInvisible is set before the capture starts and cleared only by
 * FadeOutEffect, which the event's callbacks trigger.
 */
using System;
using System.Collections;
using UnityEngine;
using ControlFreak2;
using DeadMosquito.AndroidGoodies;
using BusSimulator.UI;


namespace BusSimulator.UI
{
    public class ScreenShooter
    {
        private HUDController controller;
        private Texture2D _lastTakenScreenshot;

        private bool isHUDInvisible;

        private AudioSource audioSource;
        private AudioClip shutterSound;

        public ScreenShooter(HUDController controller)
        {
            this.controller = controller;
            audioSource = GameController.Instance.uiController.
                GetComponent<AudioSource>();

            shutterSound = controller.shutterSound;

        }

        public void HandleInput()
        {
            // GetKeyUp is true only on the release frame, so holding the key takes one shot.
            if (CF2Input.GetKeyUp(controller.screenshootKey))
            {
                GameController.Instance.uiController.
                    DisplayHUDDashboard(false);

                isHUDInvisible = true;

                GameController.Instance.StartChildCoroutine(
                    TakeScreenshot(Screen.width, Screen.height));
            }
        }

        IEnumerator TakeScreenshot(int width, int height)
        {
            // The flag is set just before this coroutine starts, so this wait normally passes on
            // its first check.
            yield return new WaitUntil(() => isHUDInvisible == true);
            // ReadPixels must run after rendering ends for the frame buffer to hold the complete
            // image without the dashboard.
            yield return new WaitForEndOfFrame();

            // The last argument requests mipmaps; Apply below uploads the read pixels and builds
            // them.
            Texture2D texture = new Texture2D(width, height,
                TextureFormat.RGB24, true);

            texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            texture.Apply();
            _lastTakenScreenshot = texture;

            FadeInEffect();
            audioSource.PlayOneShot(shutterSound);

            // Saving waits for the full length of the shutter clip, so the flash stays on screen
            // for the whole sound.
            yield return new WaitForSeconds(shutterSound.length);

            SaveScreenshot();
        }

        private void SaveScreenshot()
        {
            // The "hh" field is a 12-hour clock with no AM/PM marker.
            string screenShotName = "Screenshot-" + 
                DateTime.Now.ToString("yy-MM-dd-hh-mm-ss");

            AGFileUtils.SaveImageToGallery(_lastTakenScreenshot, 
                screenShotName, "BUSSID", ImageFormat.JPEG);

            EventManager.TriggerEvent(new
                GameplayEvent.ScreenshotTaken(_lastTakenScreenshot,
                new Action<TransactionResult>((TransactionResult result) =>
                {
                    // Only a Success result removes the flash here; the event's second callback
                    // also removes it.
                    if (result == TransactionResult.Success)
                    {
                        FadeOutEffect();
                    }
                }), () =>
                {
                    FadeOutEffect();
                }));

        }

        private void FadeInEffect()
        {
            controller.SetSwitchState("TouchZone", true);
            // A white overlay is added and faded to full opacity over 0.2 seconds to act as the
            // camera flash.
            CameraFade.Instance.CameraFadeAdd(Texture2D.whiteTexture);
            CameraFade.Instance.CameraFadeTo(1f, 0.2f);
        }

        private void FadeOutEffect()
        {
            CameraFade.Instance.CameraFadeDestroy();
            isHUDInvisible = false;
        }
    }
}
