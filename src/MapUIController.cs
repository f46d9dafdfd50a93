/*
 * Drops the map's home, sound and store buttons one after another, 0.2 s apart, with a swing sound
 * for each. It then sets the sound toggle from the saved audio setting and listens for changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;
using DG.Tweening;

public class MapUIController : MonoBehaviour
{
	public Toggle btnSound;
	public RectTransform btnHome;
	public RectTransform btnMoregame;
	public RectTransform btnStore;

	public void Init(){}

	public IEnumerator ShowUI(){
		
		yield return new WaitForSeconds (0.1f);
		btnHome.DOAnchorPosY (-60, 0.2f).SetEase (Ease.OutBack);
		AudioManager.Instance.PlaySoundEffect ("UI/RopeSwing", 1f, 0);
		((RectTransform)btnSound.transform).DOAnchorPosY (-60, 0.2f).SetEase (Ease.OutBack).SetDelay(0.2f);
		AudioManager.Instance.PlaySoundEffect ("UI/RopeSwing", 1f, 0.2f);
		btnStore.DOAnchorPosY (-60, 0.2f).SetEase (Ease.OutBack).SetDelay(0.4f);
		AudioManager.Instance.PlaySoundEffect ("UI/RopeSwing", 1f, 0.4f);

		// The saved value is 1 for sound on and 0 for muted, so the toggle is on while muted.
		int audio = PlayerPrefs.GetInt ("audio", 1);
		btnSound.GetComponent<Toggle> ().isOn = (audio == 0);
		// The listener is added after isOn is restored, so setting the saved state does not run
		// OnAudioChange.
		btnSound.GetComponent<Toggle> ().onValueChanged.AddListener (OnAudioChange);
    }

	private void OnAudioChange( bool flag ){
		AudioManager.Instance.PlaySoundEffect ("UI/button_common");
		btnSound.GetComponent<Toggle> ().isOn = flag;
		// Muted stores 0 and sets the global volume to 0; unmuted stores 1 and sets it to 1.
		PlayerPrefs.SetInt ("audio", flag ? 0 : 1);
		AudioListener.volume = flag ? 0 : 1;
		PlayerPrefs.Save ();
	}
}
