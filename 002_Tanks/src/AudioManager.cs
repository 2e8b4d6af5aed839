/*
 * Sound effects of a battle played at a place in the scene (shots, hits, explosions): a small set
 * of audio sources is kept on one object and reused, each moved to where its sound is heard. The
 * effects follow the player's sound switch and volume (SoundManager); ApplySoundVolume passes a
 * changed volume to the sources.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager audioManager;

    public int sourceCount = 10;

    private readonly List<AudioSource> sources = new List<AudioSource>();

    public static void Init()
    {
        if (audioManager != null)
        {
            return;
        }
        GameObject go = new GameObject("_AudioManager");
        audioManager = go.AddComponent<AudioManager>();
    }

    void Awake()
    {
        audioManager = this;
        for (int i = 0; i < sourceCount; i++)
        {
            GameObject child = new GameObject("AudioSource" + i);
            child.transform.parent = transform;
            AudioSource source = child.AddComponent<AudioSource>();
            source.playOnAwake = false;
            sources.Add(source);
        }
        ApplySoundVolume();
    }

    void OnDestroy()
    {
        if (audioManager == this)
        {
            audioManager = null;
        }
    }

    public void ApplySoundVolume()
    {
        float volume = SoundManager.SoundVolume;
        foreach (AudioSource source in sources)
        {
            source.volume = volume;
        }
    }

    public static void PlaySound(AudioClip clip, Vector3 pos)
    {
        if (clip == null || !SoundManager.SoundsEnabled)
        {
            return;
        }
        if (audioManager == null)
        {
            Init();
        }
        AudioSource source = audioManager.GetFreeSource();
        source.transform.position = pos;
        source.volume = SoundManager.SoundVolume;
        source.clip = clip;
        source.Play();
    }

    private AudioSource GetFreeSource()
    {
        foreach (AudioSource source in sources)
        {
            if (!source.isPlaying)
            {
                return source;
            }
        }
        // Every source is busy: the oldest one is taken over.
        AudioSource oldest = sources[0];
        sources.RemoveAt(0);
        sources.Add(oldest);
        return oldest;
    }
}
