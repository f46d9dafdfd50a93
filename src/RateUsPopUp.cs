using UnityEngine;

/// <summary>
/// Asks for a rating: rating opens the store page and is remembered, so the map stops asking.
/// </summary>
public class RateUsPopUp : BasePopUp
{
    public string storeUrl;

    public void OnClickRate()
    {
        Application.OpenURL(storeUrl);
        UnlockManager.instance.SetRateused();
        Close();
    }
}
