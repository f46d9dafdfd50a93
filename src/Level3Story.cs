/*
 * Plays the level 3 intro. The story panels move apart, allan plays one animation, and then
 * dialogue lines from the CSV play one at a time. Start must run before StartStory so the lines
 * are loaded. Each BottomText next-click advances through Skip, and after the last line OnFinish
 * moves the panels back and destroys them. OnFinish also hides SkipBtn and raises OnStoryEnd,
 * which is invoked without a null check, so a handler must be attached by then.
 */
using System;
using Bone2D;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class Level3Story : MonoBehaviour
{
    public BottomText bottomText;

    public TextAsset dialogueCsv;

    public Sprite[] headIcons;

    public event Action OnStoryEnd;

    /// <summary>
    /// Line count at load time. CheckRoleAnimation derives the current line number from it.
    /// </summary>
    private int _totalDialogueCount;

    public Armature allanArmature;
    public Armature miaArmature;

    public SpriteRenderer storyBgUp;
    public SpriteRenderer storyBgDown;

    /// <summary>
    /// Consumed from the front, one line per StartDialogue call.
    /// </summary>
    List<SoundTimeLinePlayer.TimeLineData> _datas;

    /// <summary>
    /// Runs in step with _datas: one entry is taken per line, alternating true and false across ten
    /// entries.
    /// </summary>
    List<bool> _direction;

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
        // Both panels move 10 units relative to where they are, and OnFinish reverses both moves.
        storyBgUp.transform.DOLocalMoveY(-10, 0.5f).SetRelative().OnComplete(
            () =>
            {
                // When animation 3 ends, the phone sound stops and the first line starts.
                allanArmature.PlayAnimationByIndex(3, () =>
                {
                    AudioManager.Instance.StopMusicByPath("Level3/phone_come");
                    StartCoroutine(StartDialogue());
                });
                AudioManager.Instance.PlaySoundEffect("Level3/sneezing", 1,  0.5f);
                // The phone sound starts 2.3 s after the panels finish moving.
                StartCoroutine(DelayCall(2.3f, () =>
                {
                    AudioManager.Instance.PlayMusic("Level3/phone_come", 1f, true, false);
                }));
                
            });
        storyBgDown.transform.DOLocalMoveY(10, 0.5f).SetRelative();
    }

    void ReadData()
    {
        _datas = SoundTimeLinePlayer.Instance.ReadVoiceData(dialogueCsv.ToString()).ToList();
        _totalDialogueCount = _datas.Count;

        bool[] directionList = { true, false, true, false, true, false, true, false, true, false };
        _direction = directionList.ToList();


    }

    IEnumerator StartDialogue()
    {
        // Plays exactly one line. The next line waits for Skip.
        yield return new WaitForSeconds(0.3f);

        SoundTimeLinePlayer.TimeLineData data = _datas[0];
        _datas.RemoveAt(0);
        CheckRoleAnimation(data);

        bool dir = _direction[0];
        _direction.RemoveAt(0);

        float time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () => { });
        yield return new WaitForSeconds(time + 0.5f);
    }

    void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
    {
        int index = _totalDialogueCount - _datas.Count;
        if (index == 1)
        {
            miaArmature.PlayAnimationByIndex(1);
        }
        else if (index == 2)
        {
            allanArmature.PlayAnimationByIndex(0);
        }
        else if (index % 2 == 1)
        {
            miaArmature.animIndex++;
        }
        else
        {
            allanArmature.animIndex++;
        }
        // timeLine is a 1-based head icon index, so timeLine 2 selects headIcons[1]. Out-of-range
        // values keep the previous icon.
        if ((int)data.timeLine - 1 >= 0 && (int)data.timeLine - 1 < headIcons.Length)
        {
            bottomText.headIcon.sprite = headIcons[(int)data.timeLine - 1];
        }
    }


    public void Skip()
    {
        // This also cancels a pending phone-sound DelayCall and the current line's wait.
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
        // A skip during the slide-in kills it, so its OnComplete does not start the phone.
        storyBgUp.transform.DOKill();
        bottomText.HideText();
        Messenger.DispatchEvent("EVENT_SKIP_TEXT");
        AudioManager.Instance.StopMusicByPath("Level3/phone_come");
        OnFinish();
    }

    void OnFinish()
    {
        // Unsubscribing stops later next-clicks from calling Skip again.
        bottomText.OnNextClick -= Skip;
        storyBgUp.transform.DOLocalMoveY(10, 0.5f).SetRelative();
        storyBgDown.transform.DOLocalMoveY(-10, 0.5f).SetRelative().OnComplete(() =>
        {
            Destroy(storyBgUp.gameObject);
            Destroy(storyBgDown.gameObject);
        });

        // GameObject.Find only returns active objects, so an already hidden button is skipped.
        GameObject skipBtn = GameObject.Find("SkipBtn");
        if (skipBtn != null)
        {
            skipBtn.SetActive(false);
        }

        OnStoryEnd();
    }

    private IEnumerator DelayCall(float delay, Action callback)
    {
        yield return new WaitForSeconds(delay);
        callback();
    }
}
