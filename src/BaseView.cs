using System;
using UnityEngine;

/// <summary>
/// A game view that a page shows once it has preloaded; popups wait for it to be loaded.
/// </summary>
public class BaseView : MonoBehaviour
{
    public event Action OnPreloaded;

    public bool loaded { get; private set; }

    public void StartPreLoad()
    {
        PreLoadComplete();
    }

    protected virtual void PreLoadComplete()
    {
        loaded = true;
        if (OnPreloaded != null)
        {
            OnPreloaded();
        }
    }
}
