// Stand-in for Android Goodies' AGShare: records each share request in a static list; nothing leaves the program.
using System.Collections.Generic;
using UnityEngine;

namespace DeadMosquito.AndroidGoodies
{
    public static class AGShare
    {
        public class Share
        {
            public string subject;
            public string text;
            public Texture2D image;
            public bool withChooser;
            public string chooserTitle;
        }

        /// <summary>Stand-in only: every share asked for so far.</summary>
        public static readonly List<Share> StandInShared = new List<Share>();

        static AGShare()
        {
            StandIn.OnReset += () => StandInShared.Clear();
        }

        public static void ShareTextWithImage(string subject, string text, Texture2D image, bool withChooser = true, string chooserTitle = "Share via...")
        {
            StandInShared.Add(new Share { subject = subject, text = text, image = image, withChooser = withChooser, chooserTitle = chooserTitle });
        }
    }
}
