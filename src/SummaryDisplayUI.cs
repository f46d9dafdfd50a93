/*
 * Plays a numbered series of voice sounds and types one configured string per sound over a looping
 * typing track, then raises OnFinished. Start looks up its child objects by name and overwrites
 * the inspector fields with them. Show reveals the mask, OnShow plays the opening sound, and
 * ShowText fades the background and starts StartText. Skip stops that coroutine and its sounds and
 * clears the OnFinished subscribers, so they are not called afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SummaryDisplayUI : MonoBehaviour
{
    public string startSoundPath;
    public string soundPath;
    public string typeSoundPath;

    public string[] displayStrings;

    public Transform _maskImage;
    public Transform _textBGImage;
    public Image _nextBgImage;
    public Text _nextText;
	public RectTransform _nextDisplay;

    public event Action OnFinished;

    int soundIndex;
    string _currentSoundName;

	// Use this for initialization
	void Start () {
        _maskImage = transform.Find("Mask");
        _textBGImage = transform.Find("TextBG");
        _nextBgImage = transform.Find("NextBG").GetComponent<Image>();
        _nextText = _textBGImage.GetComponentInChildren<Text>();
		_nextDisplay = _textBGImage.Find("Display").GetComponent<RectTransform>();
    }
	
    public void Skip()
    {
        // Stopping the coroutine by name works because ShowText starts it with the same string.
        StopCoroutine("StartText");
        AudioManager.Instance.StopMusicByPath(typeSoundPath);
        AudioManager.Instance.StopSoundEffect(_currentSoundName);

        OnFinished = null;
    }

    public void Show()
    {
        _maskImage.gameObject.SetActive(true);
    }

    public void OnShow()
    {
        AudioManager.Instance.PlaySoundEffect(startSoundPath);
    }

    public void ShowText()
    {
        _nextBgImage.DOFade(0, 0.5f);
        StartCoroutine("StartText");
    }

    IEnumerator StartText()
    {
        while (soundIndex < displayStrings.Length)
        {
            // Sound files are numbered from 1, so displayStrings[0] pairs with soundPath + "1".
            _currentSoundName = soundPath + (soundIndex + 1);
            var dt = AudioHelper.Instance.PlaySoundEffect(_currentSoundName);
            
            if(0 == soundIndex)
            {
                _textBGImage.gameObject.SetActive(true);
                AudioManager.Instance.PlayMusic(typeSoundPath);
            }

            if (soundIndex >= 0)
            {
                _nextText.text = string.Empty;
                // The text types linearly and finishes 0.2 s before its sound, and the wait below
                // adds 0.8 s after the sound ends.
                _nextText.DOText(displayStrings[soundIndex], dt - 0.2f).SetEase(Ease.Linear);
				_nextDisplay.DOAnchorPosX (-768, 0.7f).SetRelative ();
            }

            soundIndex++;
            yield return new WaitForSeconds(dt + 0.8f);
        }

        AudioManager.Instance.StopMusicByPath(typeSoundPath);

        if(null != OnFinished)
        {
            OnFinished();
        }
    }

    IEnumerator DelayCall(float delay, Action callback)
    {
        yield return new WaitForSeconds(delay);
        callback();
    }
}
