/*
 * Manages the level scene and exposes itself through the static Instance that the game view and
 * popups read. Once loading is removed and the scene lock passes, StartCure preloads the game
 * view, then plays the story, ShowMia and the UI in sequence. SetLevelComplete records progress,
 * plays the finish effects, and after 2 s opens the map or a present popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CurePageManager : GamePageManager {
	/// <summary>
	/// Assigned in Awake; if several managers wake, the last one wins.
	/// </summary>
	public static CurePageManager Instance;
	/// <summary>
	/// 漂浮UI的控制器
	/// </summary>
	[Space]
	public CureUIController uiController;

	/// <summary>
	/// view
	/// </summary>
	public CureGameViewController gameViewController;
	public ParticleSystem toolDoneParticle;

	private void Awake(){
		Instance = this;
	}


	protected override void Init ()
	{
    }

    protected override void OnLoadingRemoved ()
    {
		// The second argument is true unless ads were removed by in-app purchase.
		ModuleManager.Instance.EnterModule ("xxx", !PluginManager.Instance.IsAdRemovedByIAP);
		ShowSceneLock("Level3", ()=>{
			StartCure();
		});
    }

	public void StartCure(){
		BlockLayer.Show ("BlockLayer2");
		gameViewController.gameObject.SetActive (true);
		// Attached before StartPreLoad so the handler is in place when preloading completes.
		gameViewController.OnPreloaded += ()=>{
			BlockLayer.Remove (0);
			gameViewController.ShowStory(delegate {
				gameViewController.ShowMia();
				uiController.StartCoroutine(uiController.ShowUI(1.0f));
			});
		};
		gameViewController.StartPreLoad ();
	}

    protected override void OnUnlockContents ()
    {
        uiController.UnlockToolsAndDecoras();
    }

    protected override void OnUnlockLevels ()
    {
        uiController.UnlockLevels();
    }

    public void SetLevelComplete()
    {
		StartCoroutine(ShowLevelComplete());
    }

	private IEnumerator ShowLevelComplete(){
		// Only raises the unlocked map level: 2 becomes 4, while 6 stays 6.
		if (UnlockManager.instance.GetUnlockMapLevel() < 4)
		{
			sharedData ["UnlockedMap"] = 4;	
			UnlockManager.instance.SetMapLevel(4);
		}
		UnlockManager.instance.SaveLvCompleteCount();
		AudioManager.Instance.PlaySoundEffect ("UI/all_done", 1.0f, 0.0f);
		levelfinishParticle.Play();
		BlockLayer.Show ("BlockLayer2");
		yield return new WaitForSeconds (2.0f);
		BlockLayer.Remove (0);
		// Any one of these three conditions skips the present popup and loads the map directly.
		if (UnlockManager.instance.GetUnlockAllContent() || UnlockManager.instance.GetUnlockFullVersion() || PresentPopupController.AllPresentGot)
		{
			Loading.Create ("MapPage", 0.5f);
		}
		else
		{
			BasePopUp.Show<PresentPopupController>("PresentPopup",null);
		}
	}
}
