/*
 * Base of popups built from a prefab loaded from Resources by name through Show, optionally flying
 * in from a given transform. Start is a coroutine that sequences the subclass hooks around the
 * grow-in tween. Close can run only once per popup and ends with the object's destruction. The
 * last two helpers unlock tool icons and swap a sprite from StreamingAssets.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A popup made from the prefab registered under its name. It waits for checkViewLoaded, then
/// runs OnStart, OnUnlockContents when all content is bought, grows in and runs OnShow; Close
/// shrinks it, runs OnClose and onCloseEvent, and destroys it half a second later.
/// </summary>
public class BasePopUp : MonoBehaviour
{
    protected BaseView checkViewLoaded;
    public UnityEvent onCloseEvent = new UnityEvent();

    Transform m_StartPos;
    bool m_Closing;

    public static T Show<T>(string popupName, Transform startPos = null) where T : BasePopUp
    {
        // startPos is set right after Instantiate returns, which is before the copy's Start runs,
        // so Start sees it.
        T popup = Instantiate(Resources.Load<T>(popupName));
        popup.m_StartPos = startPos;
        return popup;
    }

    protected virtual IEnumerator Start()
    {
        while (checkViewLoaded != null && !checkViewLoaded.loaded)
        {
            yield return null;
        }
        OnStart();
        if (UnlockManager.instance.GetUnlockAllContent())
        {
            OnUnlockContents();
        }
        // The prefab's own position and scale are read before the popup is moved and zeroed, so
        // the tweens bring it back to exactly them.
        Vector3 home = transform.position;
        Vector3 scale = transform.localScale;
        if (m_StartPos != null)
        {
            transform.position = m_StartPos.position;
            transform.DOMove(home, 0.4f).SetEase(Ease.OutBack);
        }
        transform.localScale = Vector3.zero;
        yield return transform.DOScale(scale, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();
        OnShow();
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnShow()
    {
    }

    protected virtual void OnClose()
    {
    }

    protected virtual void OnUnlockContents()
    {
    }

    public void Close()
    {
        // A second Close while shrinking or after it is ignored.
        if (m_Closing)
        {
            return;
        }
        m_Closing = true;
        // Killing the running grow and move tweens keeps them from fighting the shrink.
        transform.DOKill();
        transform.DOScale(0f, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
        {
            OnClose();
            onCloseEvent.Invoke();
            // The object is destroyed half a second after the shrink, OnClose and onCloseEvent
            // have finished.
            Destroy(gameObject, 0.5f);
        });
    }

    protected void UnlockToolIcons(RectTransform icons)
    {
        foreach (ToolIconButton icon in icons.GetComponentsInChildren<ToolIconButton>(true))
        {
            icon.Unlock(false);
        }
    }

    protected IEnumerator LoadSpriteAndReplace(string path, SpriteRenderer target)
    {
        yield return SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, path, sprite => target.sprite = sprite);
    }
}
