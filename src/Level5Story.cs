/*
 * Plays the level's voiced intro dialogue. Start reads the CSV lines and routes BottomText's next
 * click to Skip. Each StartDialogue takes the front line and side flag, sets the head icon and
 * plays voice with text; Skip moves to the next line or finishes when none remain. The armature
 * slides 7.68 units right as the story starts and back 7.68 on finish, after which the story
 * background is destroyed and the armature hidden. OnStoryEnd is raised straight away, not after
 * that slide-out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bone2D;
using DG.Tweening;
using UnityEngine;

using Random = UnityEngine.Random;

public class Level5Story : MonoBehaviour {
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
        // SetRelative moves by 7.68 from the current x; OnFinish undoes it with -7.68.
        mainArmature.transform.DOLocalMoveX(7.68f, 0.75f).SetRelative().SetDelay(0.1f);
    }

    private List<SoundTimeLinePlayer.TimeLineData> _datas;
    private List<bool> _direction;

    private void ReadData() {
        _datas = SoundTimeLinePlayer.Instance.ReadVoiceData(dialogueCsv + "").ToList();
        _totalDialogueCount = _datas.Count;

        var direction = new[] { false, true, false, true, false, true, false, true, false };
        _direction = direction.ToList();
        Debug.Log(_totalDialogueCount);
    }

    private IEnumerator StartDialogue() {
        yield return new WaitForSeconds(0.3f);
        
        var data = _datas[0];
        // Removing the line before CheckRoleAnimation makes its index include this line. Each line
        // also consumes one side flag.
        _datas.RemoveAt(0);
        CheckRoleAnimation(data);

        var dir = _direction[0];
        _direction.RemoveAt(0);
        var time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () => { });
        yield return new WaitForSeconds(time + 0.5f);
    }

    private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data) {
        var index = _totalDialogueCount - _datas.Count;
        Debug.Log("index: " + index);

        ++mainArmature.animIndex;

        switch (index) {
            // Index 3 is the third line taken, so the laugh goes with that line.
            case 3: AudioManager.Instance.PlaySoundEffect("Sounds/LV5/laugh2", 1, 4); break;
        }

        int h = (int)data.timeLine - 1;
        if (h >= 0 && h < headIcons.Length) bottomText.headIcon.sprite = headIcons[h];
    }

    public void Skip() {
        StopAllCoroutines();
        // A Skip during the last line's wait finishes the story instead of starting another line.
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
        mainArmature.transform.DOLocalMoveX(-7.68f, 0.75f).SetRelative().OnComplete(() => {
            Destroy(storyBg.gameObject);
            mainArmature.gameObject.SetActive(false);
        });

        GameObject go = GameObject.Find("SkipBtn");
        if (go != null) go.SetActive(false);

        OnStoryEnd();
    }

    IEnumerator DelayCall(float delay, System.Action callback) {
        yield return new WaitForSeconds(delay);
        callback();
    }
}
