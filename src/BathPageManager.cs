/*
 * Drives the bath level around the game view: after loading, it clears the level's scene lock,
 * starts the view's preload, story and UI, and finishes the level. It also forwards unlock events
 * to the UI. The game view reaches it through the static Instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class BathPageManager : GamePageManager
{
    public static BathPageManager Instance;

    [Space]
    public BathUIController uiController;

    public BathGameViewController gameViewController;

    public ParticleSystem toolDoneParticle;

    /// <summary>
    /// Each Awake overwrites Instance, so the last manager to wake is the one the game view
    /// reaches.
    /// </summary>
    void Awake()
    {
        Instance = this;
    }

    protected override void Init()
    {
       
    }

    protected override void OnLoadingRemoved()
    {
        ModuleManager.Instance.EnterModule("xxx",!PluginManager.Instance.IsAdRemovedByIAP);
        ShowSceneLock("Level2", () => {
            StartMakeup();
        });
    }

    public void StartMakeup()
    {
        BlockLayer.Show("BlockLayer2");
        gameViewController.gameObject.SetActive(true);
        // Subscribed before StartPreLoad so the handler is in place however soon preloading
        // finishes.
        gameViewController.OnPreloaded += () =>
        {
            BlockLayer.Remove();
            gameViewController.ShowStory(()=>{
                uiController.StartCoroutine(uiController.ShowUI(0.7f));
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
        // Only raises the unlocked map level to 3, never lowers it.
        if (UnlockManager.instance.GetUnlockMapLevel() < 3)
        {
            sharedData["UnlockedMap"] = 3;
            UnlockManager.instance.SetMapLevel(3);
        }
        UnlockManager.instance.SaveLvCompleteCount();

        AudioManager.Instance.PlaySoundEffect("UI/all_done");

        levelfinishParticle.Play();

        BlockLayer.Show("BlockLayer2");
        yield return new WaitForSeconds(2);
        BlockLayer.Remove();

        // Goes straight to the map when content is fully unlocked or all presents are collected;
        // otherwise offers the present popup.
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
