using UnityEngine;

/// <summary>
/// Progress and purchases. Progress lives in PlayerPrefs: the unlocked map level, the current
/// level, the number of completed levels and whether the player has rated. Whether a product is
/// bought is asked of billing each time; the full version counts as everything.
/// </summary>
public class UnlockManager
{
    public static readonly UnlockManager instance = new UnlockManager();

    public static string full_version;
    public static string all_content;
    public static string all_level;
    public static string no_ads;

    /// <summary>
    /// The level the map stands on, one-based.
    /// </summary>
    public static int currentLv
    {
        get { return PlayerPrefs.GetInt("currentLv", 1); }
        set { PlayerPrefs.SetInt("currentLv", value); }
    }

    public void Init()
    {
        if (!PlayerPrefs.HasKey("mapLevel"))
        {
            SetMapLevel(1);
        }
    }

    public int GetUnlockMapLevel()
    {
        return PlayerPrefs.GetInt("mapLevel", 1);
    }

    public void SetMapLevel(int level)
    {
        PlayerPrefs.SetInt("mapLevel", level);
    }

    public void ResetMapLevel()
    {
        SetMapLevel(1);
        currentLv = 1;
    }

    public void SaveCurrentlv()
    {
        PlayerPrefs.Save();
    }

    public int GetLvCompleteCount()
    {
        return PlayerPrefs.GetInt("lvCompleteCount", 0);
    }

    public void SaveLvCompleteCount()
    {
        PlayerPrefs.SetInt("lvCompleteCount", GetLvCompleteCount() + 1);
    }

    public bool GetRateused()
    {
        return PlayerPrefs.GetInt("rateUsed", 0) == 1;
    }

    public void SetRateused()
    {
        PlayerPrefs.SetInt("rateUsed", 1);
    }

    public bool GetUnlockFullVersion()
    {
        return PluginManager.Instance.IsPurchased(full_version);
    }

    public bool GetUnlockAllContent()
    {
        return GetUnlockFullVersion() || PluginManager.Instance.IsPurchased(all_content);
    }

    public bool GetUnlockAllLevels()
    {
        return GetUnlockFullVersion() || PluginManager.Instance.IsPurchased(all_level);
    }

    public bool IsBought(IapPopUp.IapShopType type)
    {
        return type == IapPopUp.IapShopType.Free
            || type == IapPopUp.IapShopType.Full_Level && GetUnlockAllLevels()
            || type == IapPopUp.IapShopType.Full_Content && GetUnlockAllContent();
    }

    /// <summary>
    /// Called when billing reports a purchase: all levels open the whole map.
    /// </summary>
    public void OnPurchased(IapPopUp.IapShopType type)
    {
        if (type == IapPopUp.IapShopType.Full_Level)
        {
            SetMapLevel(6);
            Messenger.DispatchEvent("event_unlock_level");
        }
        else if (type == IapPopUp.IapShopType.Full_Content)
        {
            Messenger.DispatchEvent("event_unlock_content");
        }
    }

    public static string ProductOf(IapPopUp.IapShopType type)
    {
        return type == IapPopUp.IapShopType.Full_Level ? all_level : all_content;
    }
}
