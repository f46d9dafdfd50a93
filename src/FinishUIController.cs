/*
 * Animates the finish page buttons and a looping hand hint with DOTween. ShowHandTip kills any
 * earlier hint sequence before building a new one, so only one hint loop runs at a time.
 * HideHandTip kills the sequence and hides the hand.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;
using DG.Tweening;

public class FinishUIController : MonoBehaviour
{
	public RectTransform btnHome;
	public RectTransform btnStore;
	public RectTransform btnMoregame;
	public RectTransform handTip;

	private Sequence m_HandTipQue;

	void Awake(){

	}

	public void HideHandTip(){
		m_HandTipQue.Kill ();
		handTip.gameObject.SetActive (false);
	}

	public void ShowHandTip( Vector3 startPos, Vector3 endPos, float during ){

		m_HandTipQue.Kill ();
		handTip.gameObject.SetActive (true);
		handTip.GetComponentInChildren<Image> ().color = Color.white;

		handTip.position = startPos;
		handTip.transform.SetAsLastSibling ();

		// Each cycle fades the hand in over 0.2 s, moves it to endPos over during seconds with
		// OutSine, fades it out over 0.2 s and pauses for 0.2 s. SetLoops(-1) repeats the cycle
		// until the sequence is killed.
		m_HandTipQue = DOTween.Sequence ();
		m_HandTipQue.Append (handTip.GetComponentInChildren<Image> ().DOFade (1f, 0.2f));
		m_HandTipQue.Append (handTip.DOMove (endPos, during).SetEase(Ease.OutSine));
		m_HandTipQue.Append (handTip.GetComponentInChildren<Image> ().DOFade (0f, 0.2f));
		m_HandTipQue.AppendInterval (0.2f);
		m_HandTipQue.SetLoops (-1);

		m_HandTipQue.Play ();
	}

	/// <summary>
	/// Waits delay plus 0.25 seconds, then drops the store, home and more-games buttons to y = -60,
	/// each starting 0.1 s after the one before. With delay 2, the first button moves 2.25 s after
	/// the call.
	/// </summary>
	public IEnumerator ShowUI( float delay = 0 ){
		yield return new WaitForSeconds (delay);
		yield return new WaitForSeconds (0.25f);
		
		AudioManager.Instance.PlaySoundEffect ("UI/RopeSwing", 1f, 0);
		btnStore.DOAnchorPosY (-60, 0.2f).SetEase (Ease.OutBack);
		btnHome.DOAnchorPosY (-60, 0.2f).SetEase (Ease.OutBack).SetDelay(0.1f);
		btnMoregame.DOAnchorPosY (-60, 0.2f).SetEase (Ease.OutBack).SetDelay(0.2f);
		AudioManager.Instance.PlaySoundEffect ("UI/RopeSwing", 1f, 0.2f);
	}
}
