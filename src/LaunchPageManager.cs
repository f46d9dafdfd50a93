/*
 * Sets up the app at launch. It caps the frame rate, turns off multitouch and fills
 * UnlockManager's product ids from the inspector, using the iOS set first. On Android it replaces
 * them with the Google Play or Amazon set, chosen by a platform code read from the Java side.
 * After a short wait it restores the saved audio setting and the music volume, then creates the
 * loading screen that leads to HomePage.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class LaunchPageManager : MonoBehaviour
{
    [Header("ios iap id")]
    public string ios_full_version = string.Empty;

    public string ios_all_content = string.Empty;

    public string ios_all_level = string.Empty;

    public string ios_no_ads = string.Empty;

    [Header("google play iap id")]
    public string gp_full_version = string.Empty;

    public string gp_all_content = string.Empty;

    public string gp_all_level = string.Empty;

    public string gp_no_ads = string.Empty;

    [Header("amazon iap id")]
    public string amazon_full_version = string.Empty;

    public string amazon_all_content = string.Empty;

    public string amazon_all_level = string.Empty;

    public string amazon_no_ads = string.Empty;

    [Header("Other")]
    [Range(0.1f, 1f)]
    public float bgVolume = 1f;

    private IEnumerator Start()
    {
        // 0x3c is 60 frames per second.
        Application.targetFrameRate = 0x3c;
        Input.multiTouchEnabled = false;
        UnlockManager.full_version = ios_full_version.Trim();
        UnlockManager.all_content = ios_all_content.Trim();
        UnlockManager.all_level = ios_all_level.Trim();
        UnlockManager.no_ads = ios_no_ads.Trim();
        // Init runs while the iOS ids are still set; the Android branch below overwrites the
        // static ids after it.
        UnlockManager.instance.Init();
        if (Application.platform == RuntimePlatform.Android)
        {
            int num = AndroidHelper.getIapManagerAndroidObject().GetStatic<int>("platformCode");
            // A platformCode of 0x20 (32) selects the Google Play ids; any other code selects the
            // Amazon ids.
            if (num == 0x20)
            {
                UnlockManager.full_version = gp_full_version.Trim();
                UnlockManager.all_content = gp_all_content.Trim();
                UnlockManager.all_level = gp_all_level.Trim();
                UnlockManager.no_ads = gp_no_ads.Trim();
            }
            else
            {
                UnlockManager.full_version = amazon_full_version.Trim();
                UnlockManager.all_content = amazon_all_content.Trim();
                UnlockManager.all_level = amazon_all_level.Trim();
                UnlockManager.no_ads = amazon_no_ads.Trim();
            }
        }
        yield return new WaitForSeconds(0.12f);
        // The saved int, 1 if absent, becomes the master volume, so 0 mutes all audio and 1 plays
        // it at full level.
        AudioListener.volume = PlayerPrefs.GetInt("audio", 1);
        AudioManager.Instance.bgMusicVolume = bgVolume;
        if (!UnlockManager.instance.GetUnlockAllContent())
        {
        }
        Loading loading = Loading.Create("HomePage", 0f);
        loading.isLaunchLoading = true;
        // Flags this as the launch loading and sets a 2 second delay before moving on.
        loading.nextDelay = 2f;
    }
}
