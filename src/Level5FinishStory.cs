/*
 * Plays a voiced dialogue whose text alternates sides. Start reads the lines from the CSV asset
 * and hooks BottomText's next click to Skip. Each StartDialogue run takes the front line and front
 * side flag, sets the speaker's head icon, and plays voice and text together. Lines advance only
 * through Skip, which stops the current wait and starts the next line. When no lines remain, it
 * finishes by unhooking Skip, hiding the skip button and raising OnStoryEnd.
 */
using Bone2D;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class Level5FinishStory : MonoBehaviour {
    public BottomText bottomText;
    public TextAsset dialogueCsv;
    public Sprite[] headIcons;

    public event Action OnStoryEnd;
    private int _totalDialogueCount;
    public Armature mainArmature;
    public SpriteRenderer storyBg;

    void Start() {
        bottomText.OnNextClick += Skip;
        ReadData();
    }

    public void StartStory() {
        StartAnimation();
    }

    private void StartAnimation() {
        StartCoroutine(StartDialogue());
        // Slides the armature to local x = 0 over 0.5s while animation 7 plays.
        mainArmature.transform.DOLocalMoveX(0, 0.5f);
        mainArmature.PlayAnimationByIndex(7);
    }

    private List<SoundTimeLinePlayer.TimeLineData> _datas;
    private List<bool> _direction;
    private void ReadData() {
        // Appending an empty string turns the TextAsset into its text for the reader.
        _datas = SoundTimeLinePlayer.Instance.ReadVoiceData(dialogueCsv + "").ToList();
        _totalDialogueCount = _datas.Count;

        var direction = new[] { false, true, false, true, false, true, false, true, false };
        _direction = direction.ToList();
        Debug.Log(_totalDialogueCount);
    }

    private IEnumerator StartDialogue() {
        yield return new WaitForSeconds(0.3f);
        
        var data = _datas[0];
        _datas.RemoveAt(0);
        CheckRoleAnimation(data);

        var dir = _direction[0];
        _direction.RemoveAt(0);
        var time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () => { });
        yield return new WaitForSeconds(time + 0.5f);
    }

    private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data) {
        // Counts the lines already taken, so the first line gives 1 and the fourth gives 4.
        var index = _totalDialogueCount - _datas.Count;
        Debug.Log("index: " + index);

        ++mainArmature.animIndex;

        // timeLine picks the head icon one-based: 2 selects headIcons[1], while 0 or a value past
        // the array keeps the current icon.
        int h = (int)data.timeLine - 1;
        if (h >= 0 && h < headIcons.Length) bottomText.headIcon.sprite = headIcons[h];
    }

    public void Skip() {
        StopAllCoroutines();
        if (_datas.Count == 0) OnFinish();
        else StartCoroutine(StartDialogue());
    }

    public void SkipAll() {
        StopAllCoroutines();
        bottomText.HideText();

        Messenger.DispatchEvent("EVENT_SKIP_TEXT");
        OnFinish();
    }

    private void OnFinish() {
        bottomText.OnNextClick -= Skip;
        GameObject go = GameObject.Find("SkipBtn");
        if (go != null) go.SetActive(false);

        OnStoryEnd();
    }

    IEnumerator DelayCall(float delay, System.Action callback) {
        yield return new WaitForSeconds(delay);
        callback();
    }
}
