/*
 * Runs the makeup page. It exposes itself through the static Instance set in Awake, so other
 * objects reach the UI controller and particles through it. When loading finishes it enters a
 * module and starts the game view: input is blocked until preloading ends, then the story plays
 * and the UI appears. On level completion it raises the map unlock, plays the finish effects and
 * either returns to the map or shows a present popup.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MakeupPageManager : GamePageManager
{
    public static MakeupPageManager Instance;

    #region UIControllers
    [Space]
    public MakeupUIController uiController;
    #endregion
    #region GameViewControllers
    public MakeupGameViewController gameViewController;
    #endregion

    public ParticleSystem toolDoneParticle;


    void Awake()
    {
        // A later manager's Awake overwrites this reference.
        Instance = this;
    }

    protected override void Init()
    {

    }

    protected override void OnLoadingRemoved()
    {
        #region ModuleManager
        ModuleManager.Instance.EnterModule("xxx", !PluginManager.Instance.IsAdRemovedByIAP);
        #endregion

        StartMakeup();
    }

    public void StartMakeup()
    {

        BlockLayer.Show("BlockLayer2");
        gameViewController.gameObject.SetActive(true);

        #region GameViewPreLoad
        // The handler is attached before StartPreLoad, so it is in place even if preloading
        // finishes inside that call.
        gameViewController.OnPreloaded += () =>
        {
            BlockLayer.Remove(0f);
            gameViewController.ShowStory(() =>
            {
                // The UI is shown through the UI controller's own coroutine, with a 0.7 second
                // argument, after the story's callback fires.
                uiController.StartCoroutine(uiController.ShowUI(0.7f));

            });
        };
        gameViewController.StartPreLoad();
        #endregion
    }

    protected override void OnUnlockContents()
    {
        uiController.UnlockToolsAndDecoras();
    }

    protected override void OnUnlockLevels()
    {
        uiController.UnlockLevels();
    }

    public void SetLevelComplete()
    {
        StartCoroutine(ShowLevelComplete());
    }
    IEnumerator ShowLevelComplete()
    {
        // The map unlock is only raised, never lowered: a saved level of 3 is left as it is.
        if (UnlockManager.instance.GetUnlockMapLevel() < 2)
        {
            sharedData["UnlockedMap"] = 2;
            UnlockManager.instance.SetMapLevel(2);
        }

        UnlockManager.instance.SaveLvCompleteCount();

        AudioManager.Instance.PlaySoundEffect("UI/all_done");

        levelfinishParticle.Play();
        BlockLayer.Show("BlockLayer2");
        yield return new WaitForSeconds(2f);
        BlockLayer.Remove(0f);
        // If any of the three conditions holds, the game loads MapPage; otherwise the present
        // popup opens.
        if (UnlockManager.instance.GetUnlockAllContent()
            || UnlockManager.instance.GetUnlockFullVersion()
            || PresentPopupController.AllPresentGot)
        {
            Loading.Create("MapPage", 0.5f);
        }
        else
        {
            BasePopUp.Show<PresentPopupController>("PresentPopup");
        }




    }


    
}
