/*
 * Plays the first level's intro story. StartStory runs an opening armature animation; then each
 * dialogue line read from the CSV plays with its voice, speaker side and head icon, while the
 * armatures change animation by line number. _datas and _direction are consumed from the front in
 * step, one entry per line. Each next-click from bottomText advances a line; after the last line,
 * or on SkipAll, OnFinish cleans up and raises OnStoryEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Level1Story : MonoBehaviour
{
    public BottomText bottomText;

    public TextAsset dialogueCsv;

    public Sprite[] headIcons;

    private int _totalDialogueCount;

    public Bone2D.Armature storyArmature;
    public Bone2D.Armature allanArmature;

    public event Action OnStoryEnd;

    private List<SoundTimeLinePlayer.TimeLineData> _datas;

    private List<bool> _direction; //true : left false : right

    private void Start()
    {
        if (storyArmature == null)
        {
            storyArmature = GetComponentInChildren<Bone2D.Armature>();
        }
        // Skip stays subscribed until OnFinish removes it.
        bottomText.OnNextClick += Skip;
        ReadData();
    }

    public void StartStory()
    {
        StartAnimation();//starting
    }

    private void StartAnimation()
    {
        storyArmature.PlayAnimationByIndex(9, () => { 
            StartCoroutine(StartDialogue()); 
        });
    }

    private void ReadData()
    {
        _datas = SoundTimeLinePlayer.Instance.ReadVoiceData(dialogueCsv.ToString()).ToList();
        _totalDialogueCount = _datas.Count;
        // One side flag per dialogue line, in order; StartDialogue removes index 0 of both lists
        // together.
        var tempNums = new[] { true, false, false, true, false, true, false, true, false, true, true };
        _direction = tempNums.ToList();
    }

    private IEnumerator StartDialogue()
    {
        yield return new WaitForSeconds(0.2f);
        var data = _datas[0];
        _datas.RemoveAt(0);
        CheckRoleAnimation(data);
        var isLeft = _direction[0];
        _direction.RemoveAt(0);
        AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, isLeft, () => { });
    }

    private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
    {
        // The line was removed just before this call, so it counts lines already shown: with 11
        // lines and 10 left, currentDialogue is 1.
        var currentDialogue = _totalDialogueCount - _datas.Count;
        if (currentDialogue < 3)
        {
            storyArmature.PlayAnimationByIndex(currentDialogue - 1);
        }
        else if (currentDialogue > 3)
        {
            storyArmature.PlayAnimationByIndex(currentDialogue - 2);
        }
        if (currentDialogue == 3)
        {
            AudioManager.Instance.PlaySoundEffect("Level1/run", 1f, 0f);
            allanArmature.transform.localScale = Vector3.one;
            allanArmature.PlayAnimationByIndex(0, () => { });
        }
        else if (currentDialogue == 4)
        {
            Destroy(allanArmature.gameObject);
            allanArmature = null;
        }
        else if (currentDialogue == 11)
        {
            storyArmature.PlayAnimationByIndex(10);
        }
        // timeLine holds a 1-based icon number; a value outside headIcons leaves the current icon
        // in place.
        var index = (int)data.timeLine - 1;
        if (index >= 0 && index < headIcons.Length)
        {
            bottomText.headIcon.sprite = headIcons[index];
        }
    }

    public void Skip()
    {
        // Stopping coroutines first drops a pending StartDialogue, so a quick click does not queue
        // two lines.
        StopAllCoroutines();
        if (_datas.Count == 0)
        {
            OnFinish();
        }
        else
        {
            StartCoroutine(StartDialogue());
        }
    }

    public void SkipAll()
    {
        StopAllCoroutines();
        bottomText.HideText();
        Messenger.DispatchEvent("EVENT_SKIP_TEXT");
        OnFinish();
    }

    private void OnFinish()
    {
        bottomText.OnNextClick -= Skip;
        var skipbtn = GameObject.Find("SkipBtn");
        if (skipbtn != null)
        {
            skipbtn.SetActive(false);
        }
        if (allanArmature != null)
        {
            Destroy(allanArmature.gameObject);
        }
        storyArmature.gameObject.SetActive(false);
        OnStoryEnd();
    }

    private IEnumerator DelayCall(float delay, Action callback)
    {
        yield return new WaitForSeconds(delay);
        callback();
    }
}
