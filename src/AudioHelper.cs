using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Voices: plays one and tells how long it lasts, optionally with its caption on the BottomText.
/// </summary>
public class AudioHelper
{
    public static readonly AudioHelper Instance = new AudioHelper();

    public float PlaySoundEffect(string path)
    {
        AudioManager.Instance.PlaySoundEffect(path);
        AudioClip clip = Resources.Load<AudioClip>(path);
        return clip != null ? clip.length : 0f;
    }

    /// <summary>
    /// Shows the caption on the left or right side and calls onComplete when the voice ends.
    /// </summary>
    public float PlaySoundEffectWithText(string path, string text, bool isLeft, Action onComplete)
    {
        float length = PlaySoundEffect(path);
        if (BottomText.current != null)
        {
            BottomText.current.ShowText(text, isLeft);
        }
        AudioManager.Instance.StartCoroutine(CallAfter(length, onComplete));
        return length;
    }

    static IEnumerator CallAfter(float delay, Action callback)
    {
        yield return new WaitForSeconds(delay);
        if (callback != null)
        {
            callback();
        }
    }
}
