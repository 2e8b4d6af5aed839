// Stand-in for the Unity engine's audio: AudioClip, AudioSource and AudioListener keep the values the code
// sets and play nothing; a source "plays" for its clip's length in game time.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip()
        {
            name = "";
        }

        // Seconds; a clip that was never decoded lasts no time.
        internal float length;
    }

    public class AudioSource : Behaviour
    {
        float startedAt = -1f;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool playOnAwake { get; set; } = true;

        public bool ignoreListenerVolume { get; set; }

        public void Play()
        {
            startedAt = clip != null ? Time.time : -1f;
        }

        public void Stop()
        {
            startedAt = -1f;
        }

        public void PlayOneShot(AudioClip clip) { }

        // Playing while the clip lasts.
        public bool isPlaying
        {
            get
            {
                if (startedAt < 0f || clip == null || !isActiveAndEnabled)
                    return false;
                return Time.time - startedAt < clip.length;
            }
        }
    }

    public class AudioListener : Behaviour
    {
    }
}
