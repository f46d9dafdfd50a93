/*
 * Owns the cooking level page and exposes it through a static Instance so the popups and game view
 * can reach its controllers and particles. After loading and the scene lock, it preloads the game
 * view under an input block, then runs the story and shows the UI. On completion it raises the map
 * unlock to at least 5, then loads the map page or shows the present popup.
 */
using System.Collections;
using UnityEngine;

public class MakeFoodPageManager : GamePageManager
{
    public static MakeFoodPageManager Instance;

    [Space]
    public MakeFoodUIController uiController;

    public MakeFoodGameViewController gameViewController;
    public ParticleSystem toolDoneParticle;

    void Awake()
    {
        Instance = this;
    }

    protected override void Init()
    {
    }

    protected override void OnLoadingRemoved()
    {
        ModuleManager.Instance.EnterModule("xxx", !PluginManager.Instance.IsAdRemovedByIAP);
        ShowSceneLock("Level4", () =>
        {
            StartMakeFood();
        });
    }

    public void StartMakeFood()
    {
        BlockLayer.Show("BlockLayer2");
        gameViewController.gameObject.SetActive(true);
        // The handler is attached before StartPreLoad, so it is already in place when preloading
        // finishes.
        gameViewController.OnPreloaded += () =>
        {
            BlockLayer.Remove(0f);
            gameViewController.ShowStory(() =>
            {
                uiController.StartCoroutine(uiController.ShowUI(2f));
            });
        };
        gameViewController.StartPreLoad();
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
        if (UnlockManager.instance.GetUnlockMapLevel() < 5)
        {
            sharedData["UnlockedMap"] = 5;
            UnlockManager.instance.SetMapLevel(5);
        }

        UnlockManager.instance.SaveLvCompleteCount();
        AudioManager.Instance.PlaySoundEffect("UI/all_done");
        levelfinishParticle.Play();
        BlockLayer.Show("BlockLayer2");
        yield return new WaitForSeconds(2f);
        BlockLayer.Remove(0f);

        // The map page loads only if all content or the full version is unlocked, or every present
        // is collected.
        if (UnlockManager.instance.GetUnlockAllContent() || UnlockManager.instance.GetUnlockFullVersion() || PresentPopupController.AllPresentGot)
        {
            Loading.Create("MapPage", 0.5f);
        }
        else
        {
            BasePopUp.Show<PresentPopupController>("PresentPopup");
        }
    }
}
