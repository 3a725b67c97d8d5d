// Stand-in for Android Goodies' AGFileUtils: saving to the gallery writes the image under Application.persistentDataPath/Pictures.
using System.IO;
using UnityEngine;

namespace DeadMosquito.AndroidGoodies
{
    public enum ImageFormat
    {
        JPEG,
    }

    public static class AGFileUtils
    {
        /// <summary>Writes persistentDataPath/Pictures/folderName/title.jpg and returns its path.</summary>
        public static string SaveImageToGallery(Texture2D image, string title, string folderName, ImageFormat format)
        {
            string folder = Path.Combine(Path.Combine(Application.persistentDataPath, "Pictures"), folderName);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, title + ".jpg");
            File.WriteAllBytes(path, image.EncodeToJPG());
            return path;
        }
    }
}
