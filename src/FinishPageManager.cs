/*
 * Drives the finish page. When loading is removed, the Level6 scene lock callback calls
 * StartFinish. StartFinish shows a block layer, activates the game view and starts its preload.
 * When the preload completes, the block layer is removed and the story plays, and the story's
 * callback slides in the finish buttons. The game view then calls SetLevelComplete, which saves
 * the completion count, plays the effects and loads the map page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;

public class FinishPageManager : GamePageManager
{
	public static FinishPageManager Instance;

	[Space]
	public FinishUIController uiController;
	public FinishGameViewController gameViewController;
	public ParticleSystem toolDoneParticle;


	void Awake(){
		Instance = this;
	}

	protected override void Init(){}

	protected override void OnLoadingRemoved()
    {
		ModuleManager.Instance.EnterModule ("xxx", !PluginManager.Instance.IsAdRemovedByIAP);

		ShowSceneLock( "Level6", ()=>{
			StartFinish();
		});
	}

	public void StartFinish(){
		BlockLayer.Show ("BlockLayer2");

		gameViewController.gameObject.SetActive (true);
		gameViewController.OnPreloaded += () => {
			BlockLayer.Remove ();

			gameViewController.ShowStory(()=>{

				uiController.StartCoroutine(uiController.ShowUI(2));
			});				
		};
		gameViewController.StartPreLoad ();
	}

	protected override void OnUnlockContents ()
    {
        

    }

    protected override void OnUnlockLevels()
    {

    }
		
	public void SetLevelComplete(){
		
		StartCoroutine (ShowLevelComplete ());
	}

	IEnumerator ShowLevelComplete(){
		
		BlockLayer.Show ("BlockLayer2");

		UnlockManager.instance.SaveLvCompleteCount();
		AudioManager.Instance.PlaySoundEffect ("UI/all_done", 1f, 0);

		levelfinishParticle.Play ();

        // The block layer stays up for these two seconds while the sound and particle play, so
        // input is held until the map page starts loading.
        yield return new WaitForSeconds(2);
        
        BlockLayer.Remove ();
		Loading.Create ("MapPage");
	}
}
