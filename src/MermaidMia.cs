/*
 * Runs the mermaid's change from sketch to colour. ShowTouchMia shows a downward hand hint and
 * enables touch on touchBody. When touchBody reports the reveal done, the handler subscribed in
 * Start hides the hint, removes a block layer, and fades the fish body material to clear. It then
 * hides the fish body and pops in the body scales. Start must have run before the reveal finishes,
 * or nothing listens for it.
 */
using UnityEngine;
using DG.Tweening;

public class MermaidMia : MonoBehaviour
{
    public Transform normalBody; // 正常的body
    public MeshRenderer fishBody; // 鱼体
    public MermaidTouchBody touchBody; //SpriteMask可以操作
    public Material miaFishBodyMat;
    public Transform bodyScalesParent; //身体的鱼鳞片


    void Start()
    {
        // 素描变成肉

        touchBody.OnMermaidNormalBodyChangeDone += () =>
        {
            MakeupPageManager.Instance.uiController.HideHandTip();
            BlockLayer.Remove(1);
            // The getter and setter pair reads the material colour and writes "_Color", so the
            // tween fades the body to clear over 0.75s.
            DOTween.To(GetFishBodyColor, SetFishBodyColor, Color.clear, 0.75f).
                OnComplete(() =>
            {
                // The material goes back to white only after the mesh is hidden, so the reset is
                // never seen.
                miaFishBodyMat.color = Color.white;
                fishBody.gameObject.SetActive(false);
                ShowBodyScales();
            });
        };
    }

    Color GetFishBodyColor()
    {
        return miaFishBodyMat.color;
    }

    void SetFishBodyColor(Color color)
    {
        miaFishBodyMat.SetColor("_Color", color);
    }

    public void ShowTouchMia()
    {
        // The hint swipes from 0.5 to 2.5 units below the body over 1.5s, matching the downward
        // drag that MermaidTouchBody tracks.
        MakeupPageManager.Instance.uiController.ShowHandTip(touchBody.transform.position + new Vector3(0, -0.5f, 0),
            touchBody.transform.position + new Vector3(0, -2.5f, 0), 1.5f);
        touchBody.transform.parent.gameObject.SetActive(true);
        touchBody.setTouchEnable(true);
    }

    void ShowBodyScales()
    {
        for (int i = 0; i < bodyScalesParent.childCount; i++)
        {
            Transform child = bodyScalesParent.GetChild(i);
            // Child i starts growing at 0.5 + 0.3·i seconds and takes 0.3s, so the scales appear
            // one after another, e.g. the third at 1.1s.
            child.DOScale(Vector3.one, 0.3f).SetDelay(i * 0.3f + 0.5f).SetEase(Ease.OutBack);
        }


    }


}
