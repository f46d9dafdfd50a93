/*
 * Runs a scripted dialogue scene followed by a sequence of typed closing captions, then raises
 * OnStoryEnd. Start reads the dialogue lines from a CSV and hooks the bottom text's next button to
 * Skip. StartStory plays the opening animation and sounds and shows the first line. Each Skip
 * takes the next line and its direction from the front of their lists, and once both are used up
 * it shows the next button. OnNext plays the closing sounds with their captions, requests an ad
 * and then fires OnStoryEnd.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Bone2D;
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using System.Collections;

public class Level6Story : MonoBehaviour
{
    public BottomText bottomText;

    public TextAsset dialogueCsv;
    public Sprite[] headIcons;
    /// <summary>
    /// Number of lines read from the CSV. Subtracting the remaining count from it gives the 1-based
    /// number of the line now being shown.
    /// </summary>
    private int _totalDialogueCount;

    public SpriteRenderer storyBg;

    public Armature mainArmature;

    public SkeletonAnimation miaSkeleton;
    public SkeletonAnimation boySkeleton;

    public Transform next;
    public Text nextText;
    public Image nextBG;
	public RectTransform nextDisplay;

    public event Action OnStoryEnd;

    List<SoundTimeLinePlayer.TimeLineData> _datas;
    /// <summary>
    /// One flag per dialogue line, passed to PlaySoundEffectWithText and used up in step with
    /// _datas.
    /// </summary>
    List<bool> _direction;

    string[] nextStrings = {
		"Alan prepared beautiful flowers for Mia. ",
		"He believes she will be his girlfriend. ",
		"Sometimes being a new girl in high school is tough, Can Mia handle all her problems? ",
		"The boy who knocked Mia over is wearing the lost necklace, she needs to figure it out where he got it?",
		"More Mermaid Secrets will be revealed. stay tuned for our next app！"
	};

    /// <summary>
    /// Index of the next closing sound. It is kept between calls, so a later StartText resumes
    /// where the last one stopped.
    /// </summary>
    int soundIndex = 0;

    // Start is called before the first frame update
    void Start()
    {
        bottomText.OnNextClick += Skip;

        ReadData();
    }

    public void StartStory()
    {
        StartAnimation();
    }

    private void StartAnimation()
    {

        miaSkeleton.timeScale = 1.0f;
        boySkeleton.timeScale = 1.0f;

        // SetRelative makes this move the background one unit to the right of wherever it stands,
        // over three seconds.
        storyBg.transform.DOLocalMoveX(1f, 3f).SetRelative();

        AudioManager.Instance.PlaySoundEffect("Sounds/LV6/thought_bubble");
        AudioManager.Instance.PlaySoundEffect("Sounds/LV6/ahhh", 1f, 7.4f);
        AudioManager.Instance.PlaySoundEffect("Sounds/LV6/ding", 0.15f, 7f);
        AudioManager.Instance.PlaySoundEffect("Sounds/LV6/bang", 1f, 7.5f);

        TrackEntry currentEntry = boySkeleton.state.GetCurrent(0);
        currentEntry.Complete += (trackEntry) =>
        {
            Debug.Log("=>Complete: " + trackEntry.animation.name);
        };

        StartCoroutine(StartDialogue());
    }

    void ReadData()
    {
        _datas = SoundTimeLinePlayer.Instance.ReadVoiceData(dialogueCsv.ToString()).ToList();
        _totalDialogueCount = _datas.Count;

        bool[] directions = { true, true, false, true, false, true, false, true, false, true, false };
        _direction = directions.ToList();
    }

    /// <summary>
    /// Shows one dialogue line. After 0.3 s it removes the first line and direction, updates the
    /// characters and the head icon, and plays the voice together with its text. The final wait
    /// does not lead on to another line; only Skip advances the dialogue.
    /// </summary>
    IEnumerator StartDialogue()
    {
        yield return new WaitForSeconds(0.3f);

        var data = _datas[0];
        _datas.RemoveAt(0);

        CheckRoleAnimation(data);

        var dir = _direction[0];
        _direction.RemoveAt(0);
        var time = AudioHelper.Instance.PlaySoundEffectWithText(data.filePath, data.text, dir, () =>
        {
        });

        yield return new WaitForSeconds(time + 0.5f);
    }

    void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
    {
        // Example: with 10 lines read, 9 remain after the first is removed, so index is 1; the
        // third line gives index 3.
        var index = _totalDialogueCount - _datas.Count;
        // From the second line onward, the armature replaces both spine characters.
        if (2 == index)
        {
            mainArmature.gameObject.SetActive(true);
            boySkeleton.gameObject.SetActive(false);
            miaSkeleton.gameObject.SetActive(false);
        }

        // Line n (n ≥ 2) plays armature animation n - 1, so the second line plays animation 1.
        if (index > 1)
        {
            mainArmature.PlayAnimationByIndex(index - 1);
        }

        Debug.Log("index: " + index);
        if (5 == index)
        {
            AudioManager.Instance.PlaySoundEffect("Sounds/LV6/shine", 1f, 1.5f);
        }
        else if (6 == index)
        {
            AudioManager.Instance.PlaySoundEffect("Sounds/LV6/shine", 1f, 2f);
        }

        // timeLine is a 1-based index into headIcons; a value out of range leaves the current icon
        // in place.
        int hi = (int) data.timeLine - 1;
        if(hi >= 0 && hi < headIcons.Length)
        {
            bottomText.headIcon.sprite = headIcons[hi];
        }
    }

    /// <summary>
    /// Stops the running line coroutine, then shows the next line, or the next button when no lines
    /// remain.
    /// </summary>
    public void Skip()
    {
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

    /// <summary>
    /// Freezes both spine characters by setting their time scale to zero and jumps straight to the
    /// next button.
    /// </summary>
    public void SkipAll()
    {
        StopAllCoroutines();

        bottomText.HideText();
        Messenger.DispatchEvent("EVENT_SKIP_TEXT");
        miaSkeleton.timeScale = 0;
        boySkeleton.timeScale = 0;

        OnFinish();
    }

    private void OnFinish()
    {
        next.gameObject.SetActive(true);
    }

    public void OnNext()
    {
        StartCoroutine(StartText());
    }

    /// <summary>
    /// Plays sounds next0 to next5 in order and waits each one's length plus 0.8 s. Only next0
    /// plays without a caption. The increment runs first, so next1 pairs with nextStrings[0] and
    /// next5 with nextStrings[4]. When next1 plays, the caption background and the looping typing
    /// track also start.
    /// </summary>
    IEnumerator StartText()
    {
        while (soundIndex < 6)
        {
            string soundName = "Sounds/LV6/next" + soundIndex;
            var dt = AudioHelper.Instance.PlaySoundEffect(soundName);

            soundIndex++;
            if(2 == soundIndex)
            {
                nextBG.gameObject.SetActive(true);
                AudioManager.Instance.PlayMusic("Sounds/LV6/type");
            }

            if (soundIndex >= 2)
            {
                nextText.text = string.Empty;
                // Typing ends 0.2 s before the sound does, and each caption slides the display 768
                // units to the left.
                nextText.DOText(nextStrings[soundIndex - 2], dt - 0.2f);
				nextDisplay.DOAnchorPosX (-768, 0.7f).SetRelative ();
            }

            yield return new WaitForSeconds(dt + 0.8f);
        }

        AudioManager.Instance.StopMusicByPath("Sounds/LV6/type");
        AdsManager.Instance.ShowAds(AdType.Chapter5Forward);

        yield return new WaitForSeconds(1f);
        // Fires one second after the ad request; the finish view's story-end handler runs from
        // here.
        OnStoryEnd();
    }

    IEnumerator DelayCall(float delay, Action callback)
    {
        yield return new WaitForSeconds(delay);
        callback();
    }
}
