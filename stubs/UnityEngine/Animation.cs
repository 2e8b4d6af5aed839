// Stand-in for the Unity engine's animation: Animation, AnimationClip, Animator and WrapMode keep what the code
// sets; a clip "plays" for its length in game time and moves nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Loop = 2
    }

    public sealed class AnimationClip : Object
    {
        AnimationClip()
        {
            name = "";
        }

        internal float length;
    }

    public class Animation : Behaviour
    {
        // The clips by name (the first one is the default clip), as set up on the object.
        internal readonly List<AnimationClip> clips = new List<AnimationClip>();
        AnimationClip playing;
        float startedAt;

        public WrapMode wrapMode { get; set; }

        public bool Play()
        {
            if (clips.Count == 0)
                return false;
            return Play(clips[0].name);
        }

        public bool Play(string animation)
        {
            AnimationClip clip = clips.Find(c => c.name == animation);
            if (clip == null)
                return false;
            playing = clip;
            startedAt = Time.time;
            return true;
        }

        public void Stop()
        {
            playing = null;
        }

        // A looping animation plays until stopped; another one for its clip's length.
        public bool isPlaying
        {
            get
            {
                if (playing == null)
                    return false;
                if (wrapMode == WrapMode.Loop)
                    return true;
                return Time.time - startedAt < playing.length;
            }
        }
    }

    // Keeps the parameters the code sets and the state it asks to play.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        internal string playingState;

        public void SetBool(string name, bool value) => bools[name] = value;

        public void Play(string stateName) => playingState = stateName;
    }
}
