/*
 * Plays a voiced, captioned story. Start reads the CSV into a queue of lines and a parallel list
 * of flags, and StartStory plays the first line. Each next-click on bottomText calls Skip, which
 * plays the following line or, once the queue is empty, raises OnStoryEnd through OnFinish.
 * SkipAll hides the text, freezes the armature and ends at once.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Bone2D;

public class Level2Story : MonoBehaviour {
	//对话模板
	public BottomText bottomText;
	//读取对话文表
	public TextAsset dialogueCsv;
	//图片模板
	public Sprite[] headIcons;
	//总共多少句对话
	private int _totalDialogueCount;

	//骨骼动画播放器
	public Armature storyArmature;

	private List<SoundTimeLinePlayer.TimeLineData> _datas;
	private List<bool> _direction;

	public event Action OnStoryEnd;


	private void Start () {
		if (storyArmature == null) {
			storyArmature = transform.GetComponentInChildren<Armature> ();
		}
		bottomText.OnNextClick +=  Skip;

		ReadData ();
	}

	public void StartStory(){

		StartAnimation ();
	}

	private void StartAnimation(){
		StartCoroutine( StartDialogue ());
	}

	private void ReadData()
	{
		_datas = SoundTimeLinePlayer.Instance.ReadVoiceData (dialogueCsv.ToString()).ToList();
		_totalDialogueCount = _datas.Count;

		// The flags are consumed in step with _datas, and each one is passed with its line to
		// PlaySoundEffectWithText.
		bool[] direction = {true,false,false,true,false,true,false,true,false,true,false};
		_direction = direction.ToList();
	}

	//带有 有声音 有文字 的对话
	private IEnumerator StartDialogue()
	{
		yield return new WaitForSeconds(0.2f);
		{
			// The line and its flag are taken from the front of both lists together, which keeps
			// the two lists aligned.
			var data = _datas[0];
			_datas.RemoveAt(0);
			CheckRoleAnimation(data);
			bool r = _direction[0];
			_direction.RemoveAt (0);
			AudioHelper.Instance.PlaySoundEffectWithText(data.filePath,data.text,r,()=>
				{
				}
			);
		}
	}

	private void CheckRoleAnimation(SoundTimeLinePlayer.TimeLineData data)
	{
		// Called after removal, so index counts the lines played so far, this one included. With
		// 11 lines, the first call gives 11 - 10 = 1: the thought-bubble sound plays and animation
		// 0 runs. The sound plays for the first three lines only.
		var index = _totalDialogueCount - _datas.Count;
		if (index < 4) {
			AudioManager.Instance.PlaySoundEffect("Sounds/LV2/thought_bubble", 1, 0.5f);
		}

		storyArmature.PlayAnimationByIndex(index - 1);

		//这里，因为timeline 是枚举的值。如果播放顺序（xml里的）和枚举顺序一致就不会出事儿，否则要改艺术字为罗马字
			int role = (int)data.timeLine -1;
			// An enum value outside the icon range keeps the previous head icon.
			if (role >= 0 && role < headIcons.Length) {
				bottomText.headIcon.sprite = headIcons [role];
			}
	}

	//手动跳过一句
	public void Skip()
	{
		// Stopping the pending line first ensures only one dialogue coroutine runs.
		StopAllCoroutines();

		if (_datas.Count == 0) {
			OnFinish ();
		} else {
			StartCoroutine (StartDialogue ());
		}
	}

	//点击略过直接读完所有剧情
	public void SkipAll()
	{
		StopAllCoroutines();
		bottomText.HideText();

		Messenger.DispatchEvent("EVENT_SKIP_TEXT");

		storyArmature.PlayAnimationByIndex(10);
		// A zero animator speed holds the armature on that animation.
		storyArmature.animator.speed = 0;

		OnFinish();
	}

	//阅读完成
	private void OnFinish()
	{
		// Unsubscribing here means later clicks no longer advance the dialogue.
		bottomText.OnNextClick -= Skip;
		GameObject skipBtn =GameObject.Find ("SkipBtn");
		if(skipBtn!=null){
			skipBtn.SetActive (false);
		}
		OnStoryEnd.Invoke ();
	}

	private IEnumerator DelayCall(float delay , Action callback){
		yield return new WaitForSeconds (delay);
		callback.Invoke ();
	}
}
