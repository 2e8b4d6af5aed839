// Stand-in for the Unity engine's particles: ParticleSystem and the older ParticleEmitter keep their settings
// and play state and draw nothing.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool playing;
        bool paused;

        public float startLifetime { get; set; } = 5f;

        public float startSpeed { get; set; } = 5f;

        public float startSize { get; set; } = 1f;

        public float startRotation { get; set; }

        public float emissionRate { get; set; } = 10f;

        public bool enableEmission { get; set; } = true;

        // Playing from Play until Stop; no particle runs out here.
        public bool isPlaying => playing && !paused;

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            playing = true;
            paused = false;
            if (withChildren)
                foreach (ParticleSystem ps in Children())
                    ps.Play(false);
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            foreach (ParticleSystem ps in Children())
                ps.Stop();
        }

        public void Clear() { }

        // Moves the system on by t seconds and leaves it paused, as the engine does.
        public void Simulate(float t, bool withChildren, bool restart)
        {
            playing = true;
            paused = true;
            if (withChildren)
                foreach (ParticleSystem ps in Children())
                    ps.Simulate(t, false, restart);
        }

        ParticleSystem[] Children()
        {
            return Array.FindAll(GetComponentsInChildren<ParticleSystem>(true), p => p != this);
        }
    }

    public class ParticleEmitter : Component
    {
        public bool enabled { get; set; } = true;
    }
}
