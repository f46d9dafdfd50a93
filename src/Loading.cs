using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The loading overlay: after delay it covers the screen, loads the scene, waits nextDelay and
/// goes away. It survives the scene change; current is set while it runs.
/// </summary>
public class Loading : MonoBehaviour
{
    public static Loading current;

    public bool isLaunchLoading;
    public float nextDelay;

    string m_SceneName;
    float m_Delay;

    public static Loading Create(string sceneName, float delay = 0)
    {
        var go = new GameObject("Loading", typeof(RectTransform));
        DontDestroyOnLoad(go);
        current = go.AddComponent<Loading>();
        current.m_SceneName = sceneName;
        current.m_Delay = delay;
        return current;
    }

    IEnumerator Start()
    {
        yield return new WaitForSeconds(m_Delay);
        gameObject.AddComponent<Canvas>().sortingOrder = 2000;
        Image cover = gameObject.AddComponent<Image>();
        cover.rectTransform.sizeDelta = new Vector2(100000, 100000);
        cover.color = Color.black;
        if (!isLaunchLoading)
        {
            cover.color = Color.clear;
            yield return cover.DOFade(1, 0.3f).WaitForCompletion();
        }
        SceneManager.LoadScene(m_SceneName);
        yield return null;
        yield return new WaitForSeconds(nextDelay);
        yield return cover.DOFade(0, 0.3f).WaitForCompletion();
        current = null;
        Destroy(gameObject);
    }
}
