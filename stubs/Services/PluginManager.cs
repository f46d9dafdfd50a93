// Stand-in for the native plugin bridge and its store billing. Nothing is bought here: a product
// counts as paid only after a test's own call to MarkPaid, and a purchase answers with that.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PluginManager
{
    static PluginManager s_Instance;
    readonly HashSet<string> m_Paid = new HashSet<string>();

    static PluginManager() { Engine.onReset += () => s_Instance = null; }

    public static PluginManager Instance { get { return s_Instance ?? (s_Instance = new PluginManager()); } }

    // Any purchase removes the ads.
    public bool IsAdRemovedByIAP { get { return m_Paid.Count > 0; } }

    public bool IsPurchased(string productId) { return !string.IsNullOrEmpty(productId) && m_Paid.Contains(productId); }

    public void Purchase(string productId, Action<bool> onResult)
    {
        Debug.Log("PluginManager.Purchase " + productId);
        onResult(IsPurchased(productId));
    }

    // For tests only: the store reports this product as paid from now on.
    public void MarkPaid(string productId) { m_Paid.Add(productId); }

    public void QuitGame() { Application.Quit(); }
}
