/*
 * Plays sound effects and music through AudioSources on child objects of one persistent manager
 * object, each child named by its path. An effect gets its own child that a coroutine removes once
 * it stops playing. Music children are also tracked in a dictionary keyed by path, so a path plays
 * at most one tracked source and PlayMusic can keep or replace it. StopSoundEffect and
 * StopMusicByPath find sources by child name and by dictionary key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays sound effects and music from Resources (a missing clip is silence). One instance lives
/// across scenes; music is keyed by its path.
/// </summary>
public class AudioManager : MonoBehaviour
{
    static AudioManager s_Instance;

    public float bgMusicVolume = 1f;

    readonly Dictionary<string, AudioSource> m_Music = new Dictionary<string, AudioSource>();

    /// <summary>
    /// The first access creates the manager and marks it DontDestroyOnLoad, so every later scene
    /// uses the same object and its sources.
    /// </summary>
    public static AudioManager Instance
    {
        get
        {
            if (s_Instance == null)
            {
                var go = new GameObject("AudioManager");
                DontDestroyOnLoad(go);
                s_Instance = go.AddComponent<AudioManager>();
            }
            return s_Instance;
        }
    }

    /// <summary>
    /// The child takes the path as its name, and the next line makes it a child of the manager,
    /// which StopSoundEffect depends on. It starts playing at once.
    /// </summary>
    AudioSource NewSource(string path, AudioClip clip, float volume, bool loop)
    {
        var go = new GameObject(path);
        go.transform.SetParent(transform);
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.loop = loop;
        source.Play();
        return source;
    }

    public void PlaySoundEffect(string path, float volume = 1, float delay = 0)
    {
        StartCoroutine(PlayEffect(path, Resources.Load<AudioClip>(path), volume, delay));
    }

    public void PlaySoundEffect(AudioClip clip)
    {
        StartCoroutine(PlayEffect(clip.name, clip, 1, 0));
    }

    IEnumerator PlayEffect(string path, AudioClip clip, float volume, float delay)
    {
        AudioSource source = NewSource(path, clip, volume, false);
        // With a delay the source is made and stopped at once, so it can be found and stopped by
        // name while it waits.
        if (delay > 0)
        {
            source.Stop();
            yield return new WaitForSeconds(delay);
            // StopSoundEffect may have destroyed the source during the wait, and then the
            // coroutine just ends.
            if (source == null)
            {
                yield break;
            }
            source.Play();
        }
        // This polls every frame. With a null clip nothing plays, so the loop ends at once and the
        // child is removed.
        while (source != null && source.isPlaying)
        {
            yield return null;
        }
        if (source != null)
        {
            Destroy(source.gameObject);
        }
    }

    /// <summary>
    /// Stops that effect, also one still waiting for its delay.
    /// </summary>
    public void StopSoundEffect(string path)
    {
        foreach (Transform child in transform)
        {
            // Every child with this name is destroyed, including duplicate effects and a music
            // source registered under the same path.
            if (child.name == path)
            {
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// With restart, music already playing starts again; otherwise it carries on.
    /// </summary>
    public void PlayMusic(string path, float volume = 1, bool loop = true, bool restart = false)
    {
        PlayMusic(path, Resources.Load<AudioClip>(path), volume, loop, restart);
    }

    public void PlayMusic(string path, AudioClip clip, float volume, bool loop, bool restart)
    {
        // Only a live, still-playing source with restart false is kept. A finished, destroyed or
        // missing entry, or restart true, leads to a fresh source.
        if (m_Music.TryGetValue(path, out AudioSource playing) && playing != null && playing.isPlaying)
        {
            if (!restart)
            {
                return;
            }
        }
        StopMusicByPath(path);
        // The volume is scaled by bgMusicVolume, so 0.5 with bgMusicVolume 0.8 plays at 0.4.
        m_Music[path] = NewSource(path, clip, volume * bgMusicVolume, loop);
    }

    public void StopMusicByPath(string path)
    {
        if (m_Music.TryGetValue(path, out AudioSource playing))
        {
            // The entry is removed even when its source object is already gone.
            m_Music.Remove(path);
            if (playing != null)
            {
                Destroy(playing.gameObject);
            }
        }
    }
}
