// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener): silent; isPlaying follows Play/Stop and the clip's length.
using System;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public class AudioClip : Object
    {
        internal AudioClip(string name, float length) { this.name = name; this.length = length; }
        public float length { get; }
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;
        /// <summary>A silent clip standing where art or a download would be.</summary>
        internal static AudioClip Placeholder(string name) => new AudioClip(name, 1f);
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] bool playing, paused;
        [NonSerialized] float startedAt, pausedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;

        float Elapsed => (paused ? pausedAt : Time.unscaledTime) - startedAt;

        /// <summary>True from Play until Stop, or until a non-looping clip's length has passed (at its pitch).</summary>
        public bool isPlaying => playing && !paused && isActiveAndEnabled && clip != null
            && (loop || Elapsed * Math.Abs(pitch) < clip.length);

        public void Play() { playing = true; paused = false; startedAt = Time.unscaledTime; }
        public void Stop() { playing = false; paused = false; }
        /// <summary>Plays a clip over the current one; silent, and does not change isPlaying.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }
}
