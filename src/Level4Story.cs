/*
 * Plays the level's opening dialogue between two armature characters. Two background panels slide
 * apart, then each click on the bottom text advances one line. Lines are read once from a CSV into
 * a queue, and each step removes one line and one direction flag. The speaker is chosen by the
 * line's position, odd or even. Once the queue is empty, a click or SkipAll slides the panels
 * back, destroys them and raises OnStoryEnd.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using Bone2D;

public class Level4Story : MonoBehaviour
{
    public BottomText bottomText;
    public TextAsset dialogueCsv;
    public Sprite[] headIcons;
    int _totalDialogueCount = 0;
    public Armature miaArmature;
    public Armature momArmature;
    public SpriteRenderer storyBgUp, storyBgDown;
    List<SoundTimeLinePlayer.TimeLineData> _datas;
    List<bool> _direction;

    public event Action OnStoryEnd;

    void Start()
    {
        bottomText.OnNextClick += Skip;
        ReadData();
    }

    public void StartStory()
    {
        StartAnimation();
    }

    void StartAnimation()
    {
        ShowArmature();
    }

    void ShowArmature()
    {
        storyBgUp.transform.DOLocalMoveY(-10, 0.5f).SetRelative().OnComplete(() =>
        {
            StartCoroutine(StartDialogue());
        });
        storyBgDown.transform.DOLocalMoveY(10, 0.5f).SetRelative();
    }

    void ReadData()
    {
        _datas = SoundTimeLinePlayer.Instance.ReadVoiceData(dialogueCsv.ToString()).ToList();
        _totalDialogueCount = _datas.Count;
        // One flag is consumed per line, so this list needs at least as many entries as the CSV
        // has lines.
        bool[] dirs = new bool[] { true, false, true, false, true, false, true, false };
        _direction = dirs.ToList();
    }

    IEnumerator StartDialogue()
    {
        yield return new WaitForSeconds(0.3f);

        // first
        var data = _datas[0];
        _datas.RemoveAt(0);
        CheckRoleAnimation(data);

        var dir = _direction[0];
        _direction.RemoveAt(0);
        // The index is the total minus the lines left after removal. With 6 lines, the first gives
        // 6 − 5 = 1, which is odd and plays the first speaker's idle on the voice callback.
        int index = _totalDialogueCount - _datas.Count;
        float time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () =>
        {
            if (index % 2 == 1)
                miaArmature.animator.CrossFade("2Standby", 0.05f);
            else
                momArmature.animator.CrossFade("1default", 0.05f);
        });

        // last
        yield return new WaitForSeconds(time + 0.5f);
    }

    void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
    {
        // Called after RemoveAt, so this gives the same value as StartDialogue's index.
        int index = _totalDialogueCount - _datas.Count;
        Debug.Log("index: " + index);
        if (index % 2 == 1)
        {
            miaArmature.animator.CrossFade("1speak", 0.1f);
            momArmature.animator.CrossFade("1default", 0.1f);
        }
        else
        {
            miaArmature.animator.CrossFade("2Standby", 0.1f);
            momArmature.animator.CrossFade("2speak2", 0.1f);
        }

        // timeLine is 1-based. Values outside the icon array leave the current icon unchanged.
        int headIconIndex = (int)data.timeLine - 1;
        if (headIconIndex >= 0 && headIconIndex < headIcons.Length)
        {
            bottomText.headIcon.sprite = headIcons[headIconIndex];
        }
    }

    /// <summary>
    /// Stopping coroutines ends the current line's wait before the next line starts.
    /// </summary>
    public void Skip()
    {
        StopAllCoroutines();
        if (_datas.Count == 0)
        {
            OnFinish();
            return;
        }
        StartCoroutine(StartDialogue());
    }

    public void SkipAll()
    {
        StopAllCoroutines();
        // A skip during the slide-in kills it, so its OnComplete does not start the dialogue.
        storyBgUp.transform.DOKill();
        bottomText.HideText();
        Messenger.DispatchEvent("EVENT_SKIP_TEXT");
        OnFinish();
    }

    void OnFinish()
    {
        // Unsubscribing stops later clicks from calling Skip again. OnStoryEnd must have a
        // subscriber, because it is invoked without a null check.
        bottomText.OnNextClick -= Skip;
        // The panels reverse their opening slide and are destroyed when the lower one arrives.
        storyBgUp.transform.DOLocalMoveY(10, 0.5f).SetRelative();
        storyBgDown.transform.DOLocalMoveY(-10, 0.5f).SetRelative().OnComplete(() =>
        {
            Destroy(storyBgUp.gameObject);
            Destroy(storyBgDown.gameObject);
        });

        GameObject skipBtn = GameObject.Find("SkipBtn");
        if (skipBtn != null)
            skipBtn.SetActive(false);
        OnStoryEnd();
    }

    IEnumerator DelayCall(float delay, Action callback)
    {
        yield return new WaitForSeconds(delay);
        callback();
    }
}
