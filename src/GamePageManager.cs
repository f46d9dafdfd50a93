using System;
using UnityEngine;

/// <summary>
/// A page: after its preload it runs Init, then OnLoadingRemoved once no Loading covers the
/// screen. OnUnlockContents and OnUnlockLevels run after Init when those purchases are owned, and
/// again when they are bought.
/// </summary>
public class GamePageManager : BasePageManager
{
    public static GamePageManager gamePageInstance;

    public ParticleSystem levelfinishParticle;
    public ParticleSystem togetherParticle;
    public ParticleSystem quanpingParticle;
    public ParticleSystem quanpingsmallParticle;

    string[] m_Sounds;
    int m_SoundRandCount;

    protected override void Start()
    {
        gamePageInstance = this;
        Messenger.AddListener("event_unlock_content", OnUnlockContents);
        Messenger.AddListener("event_unlock_level", OnUnlockLevels);
        base.Start();
    }

    protected virtual void OnDestroy()
    {
        Messenger.RemoveListener("event_unlock_content", OnUnlockContents);
        Messenger.RemoveListener("event_unlock_level", OnUnlockLevels);
    }

    protected override void PreLoadComplete()
    {
        Init();
        if (UnlockManager.instance.GetUnlockAllContent())
        {
            OnUnlockContents();
        }
        if (UnlockManager.instance.GetUnlockAllLevels())
        {
            OnUnlockLevels();
        }
        StartCoroutine(WaitLoadingRemoved());
    }

    System.Collections.IEnumerator WaitLoadingRemoved()
    {
        while (Loading.current != null)
        {
            yield return null;
        }
        OnLoadingRemoved();
    }

    protected virtual void Init()
    {
    }

    protected virtual void OnLoadingRemoved()
    {
    }

    protected virtual void OnUnlockContents()
    {
    }

    protected virtual void OnUnlockLevels()
    {
    }

    /// <summary>
    /// Runs onUnlocked at once when the level ("Level3" is level 3) is open on the map or all
    /// levels are bought; otherwise it offers the levels purchase and runs onUnlocked only if it
    /// succeeds.
    /// </summary>
    protected void ShowSceneLock(string levelKey, Action onUnlocked)
    {
        int level = int.Parse(levelKey.Substring("Level".Length));
        if (level <= UnlockManager.instance.GetUnlockMapLevel() || UnlockManager.instance.GetUnlockAllLevels())
        {
            onUnlocked();
        }
        else
        {
            IapPopUp.Show(IapPopUp.IapShopType.Full_Level, bought =>
            {
                if (bought)
                {
                    onUnlocked();
                }
            });
        }
    }

    public void SetSounds(string[] soundPaths)
    {
        m_Sounds = soundPaths;
    }

    /// <summary>
    /// Praise is not said every time: one of the sounds plays on every third call.
    /// </summary>
    public void PlayRandomSound()
    {
        if (++m_SoundRandCount % 3 == 0)
        {
            PlayRandomSoundImmediately();
        }
    }

    public void ResetSoundRandCount()
    {
        m_SoundRandCount = 0;
    }

    public void PlayRandomSoundImmediately()
    {
        if (m_Sounds != null && m_Sounds.Length > 0)
        {
            AudioManager.Instance.PlaySoundEffect(m_Sounds[UnityEngine.Random.Range(0, m_Sounds.Length)]);
        }
    }
}
