/*
 * Runs the cinema level page. Once loading is gone, it enters a module, with ads unless they were
 * removed by purchase, and shows a scene lock for Level5; unlocking it starts the game view.
 * Starting blocks input, activates and preloads the game view, then plays its story and slides the
 * UI in after a two-second delay. Finishing a level raises the saved map level to at least 6,
 * plays the done sound and particle, and blocks input for two seconds. It then loads the map page
 * or shows the present popup.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class CinemaPageManager : GamePageManager {
    public static CinemaPageManager Instance;

    [Space]
    public CinemaUIController uiController;
    public CinemaGameViewController gameViewController;
    public ParticleSystem toolDoneParticle;

    private void Awake() {
        Instance = this;
    }

    protected override void Init() {
        
    }

    protected override void OnLoadingRemoved() {
        ModuleManager.Instance.EnterModule("xxx", !PluginManager.Instance.IsAdRemovedByIAP);

        ShowSceneLock("Level5", () => {
            // 解锁
            StartCleanup();
        });
    }

    public void StartCleanup() {
        BlockLayer.Show();

        gameViewController.gameObject.SetActive(true);
        // The handler is attached before StartPreLoad is called, so it is in place whenever
        // preloading reports done; it lifts the input block before the story starts.
        gameViewController.OnPreloaded += () => {
            BlockLayer.Remove();

            gameViewController.ShowStory(() => {
                uiController.StartCoroutine(uiController.ShowUI(2f));
            });
        };
        gameViewController.StartPreLoad();
    }

    protected override void OnUnlockContents() {
        uiController.UnlockToolsAndDecoras();
    }

    protected override void OnUnlockLevels() {
        uiController.UnlockLevels();
    }

    public void SetLevelComplete()
    {
        StartCoroutine(ShowLevelComplete());
    }

    IEnumerator ShowLevelComplete() {
        // This only raises the map level; a saved level of 6 or more is left unchanged.
        if (UnlockManager.instance.GetUnlockMapLevel() < 6) {
            sharedData["UnlockedMap"] = 6;
            UnlockManager.instance.SetMapLevel(6);
        }

        UnlockManager.instance.SaveLvCompleteCount();

        AudioManager.Instance.PlaySoundEffect("UI/all_done");
        levelfinishParticle.Play();

        BlockLayer.Show();
        yield return new WaitForSeconds(2f);
        BlockLayer.Remove();

        // Any one of these three checks is enough to skip the present popup and go straight to the
        // map.
        if (UnlockManager.instance.GetUnlockAllContent() || UnlockManager.instance.GetUnlockFullVersion() || PresentPopupController.AllPresentGot) {
            Loading.Create("MapPage");
        } else {
            BasePopUp.Show<PresentPopupController>("PresentPopup");
        }
    }
}
