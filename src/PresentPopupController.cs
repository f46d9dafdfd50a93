using System.Linq;
using UnityEngine;

/// <summary>
/// The gift after a level: taking it marks that level's present as got. Closing goes to the map.
/// </summary>
public class PresentPopupController : BasePopUp
{
    /// <summary>
    /// Levels 1 to 5 each offer a present.
    /// </summary>
    public static bool AllPresentGot
    {
        get { return Enumerable.Range(1, 5).All(level => PlayerPrefs.GetInt("present_" + level, 0) == 1); }
    }

    public void TakePresent()
    {
        PlayerPrefs.SetInt("present_" + UnlockManager.currentLv, 1);
        Close();
    }

    protected override void OnClose()
    {
        base.OnClose();
        Loading.Create("MapPage", 0.5f);
    }
}
