/*
 * Shows one purchase offer and reports whether it was paid. Show builds the popup in code at
 * sorting order 400, under the confirm popup's 500, unless one is already open. Buy asks
 * PluginManager to buy the product for m_Type, records a paid purchase with UnlockManager, passes
 * the outcome to the callback and closes. OnClose clears Instance so the next Show builds a fresh
 * popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers one purchase; buying asks billing. Instance is the one open, if any.
/// </summary>
public class IapPopUp : BasePopUp
{
    public enum IapShopType
    {
        Free,
        Full_Level,
        Full_Content,
    }

    public static IapPopUp Instance;

    IapShopType m_Type;
    Action<bool> m_OnResult;

    public static IapPopUp Show(IapShopType type, Action<bool> onResult)
    {
        // A second request while one is open gets the existing popup; its type and callback are
        // dropped, so that caller is never called back.
        if (Instance != null)
        {
            return Instance;
        }
        GameObject root = ConfirmPopUpController.NewPanel("IapPopUp", null, Vector2.zero, new Vector2(100000, 100000), new Color(0, 0, 0, 0.5f));
        root.AddComponent<Canvas>().sortingOrder = 400;
        root.transform.localScale = Vector3.one * 0.01f;
        Instance = root.AddComponent<IapPopUp>();
        Instance.m_Type = type;
        Instance.m_OnResult = onResult;
        // Every type except Full_Level, Free included, gets the content label.
        ConfirmPopUpController.NewText("Info", root.transform, type == IapShopType.Full_Level ? "Unlock all levels" : "Unlock all content");
        IapPopUp popup = Instance;
        ConfirmPopUpController.NewPanel("Buy", root.transform, new Vector2(0, -100), new Vector2(240, 90), Color.white).AddComponent<Button>().onClick.AddListener(popup.Buy);
        ConfirmPopUpController.NewPanel("CloseBtn", root.transform, new Vector2(300, 200), new Vector2(80, 80), Color.white).AddComponent<Button>().onClick.AddListener(popup.Close);
        return Instance;
    }

    void Buy()
    {
        PluginManager.Instance.Purchase(UnlockManager.ProductOf(m_Type), paid =>
        {
            if (paid)
            {
                // The purchase is recorded before m_OnResult runs.
                UnlockManager.instance.OnPurchased(m_Type);
            }
            if (m_OnResult != null)
            {
                m_OnResult(paid);
            }
            // Close runs whether or not the payment went through.
            Close();
        });
    }

    protected override void OnClose()
    {
        base.OnClose();
        Instance = null;
    }
}
