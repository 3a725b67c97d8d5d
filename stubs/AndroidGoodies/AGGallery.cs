// Stand-in for Android Goodies' AGGallery and AGFilePicker: a pick returns nothing (the player cancels) unless a test hands the picker a file.
using System;
using UnityEngine;

namespace DeadMosquito.AndroidGoodies
{
    public enum ImageResultSize
    {
        Original,
    }

    public class ImagePickResult
    {
        public ImagePickResult(string originalPath) { OriginalPath = originalPath; }
        public string OriginalPath { get; private set; }
    }

    public class AudioPickResult
    {
        public AudioPickResult(string originalPath) { OriginalPath = originalPath; }
        public string OriginalPath { get; private set; }
    }

    /// <summary>The answer comes on the next frame; a handed file is used by one pick only.</summary>
    public static class AGGallery
    {
        static string handed;

        static AGGallery()
        {
            StandIn.OnReset += () => handed = null;
        }

        /// <summary>Stand-in only: the player picks this image file at the next pick.</summary>
        public static void StandInHandFile(string path) { handed = path; }

        public static void PickImageFromGallery(Action<ImagePickResult> onSuccess, Action<string> onError, ImageResultSize maxSize = ImageResultSize.Original)
        {
            string path = handed;
            handed = null;
            StandIn.Post(() =>
            {
                if (path != null) onSuccess(new ImagePickResult(path));
                else onError("Picking image was cancelled");
            });
        }
    }

    /// <summary>The answer comes on the next frame; a handed file is used by one pick only.</summary>
    public static class AGFilePicker
    {
        static string handed;

        static AGFilePicker()
        {
            StandIn.OnReset += () => handed = null;
        }

        /// <summary>Stand-in only: the player picks this audio file at the next pick.</summary>
        public static void StandInHandFile(string path) { handed = path; }

        public static void PickAudio(Action<AudioPickResult> onSuccess, Action<string> onError)
        {
            string path = handed;
            handed = null;
            StandIn.Post(() =>
            {
                if (path != null) onSuccess(new AudioPickResult(path));
                else onError("Picking audio was cancelled");
            });
        }
    }
}
