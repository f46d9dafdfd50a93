/*
 * Shows one nostril's treatment popup. On show, a hand tip slides from the laser tool to its first
 * collider. Each hover call changes the hit target's size by a sine-driven step until it shrinks
 * below 0.3. The tool then slides out, and OnFinished closes the popup and hands it to the game
 * view's RefreshNose. targetName is set by the opener.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System;

public class CureNosePopupController : BasePopUp {

	public RectTransform handTip;

	/// <summary>
	/// laser刀具的根节点，用于设置手指的方向
	/// </summary>
	public Transform toolLaser;
	public GameObject nose;
	public UnityEngine.UI.Image hole;
	public ParticleSystem particle;

	[HideInInspector]public string targetName;
	/// <summary>
	/// Incremented on each hover and used as the sine input, so successive hovers grow and shrink
	/// by different amounts.
	/// </summary>
	private int _hoverCount = 0;



	private void Awake ()
	{
    }

	protected override IEnumerator Start(){
		checkViewLoaded = CurePageManager.Instance.gameViewController;
		return base.Start ();
	}

	protected override void OnUnlockContents (){
	}

	protected override void OnStart ()
	{
		base.OnStart ();
	}

	private IEnumerator delayCallFunc(float delay, Action callBack){
		yield return new WaitForSeconds(delay);
		callBack ();
	}

	protected override void OnShow ()
	{
		base.OnShow ();
		if (handTip) {
			handTip.transform.position = toolLaser.position;
			//根据工具指向的病灶来设定移动方向
			handTip.gameObject.SetActive(true);
			// Restart loops replay the 2 s slide three times, then the tip hides.
			handTip.transform.DOMove (toolLaser.GetComponent<CollisionTriggerTool> ().colliders [0].transform.position, 2f).SetLoops (3, LoopType.Restart).OnComplete(()=>{ handTip.gameObject.SetActive(false);});
		}
	}

	public void OnToolHover(CollisionTriggerTool tool){
		Transform target =  tool.currentCollider.transform;

		// Example: count 0 gives sin(0)·0.1−0.01 = −0.01, count 1 gives about 0.074, count 4 about
		// −0.086. The −0.01 bias makes the target drift smaller over many hovers.
		float rValue = Mathf.Sin (_hoverCount++) * 0.1f - 0.01f;
		// Only x and y follow rValue.
		target.localScale += new Vector3 (rValue, rValue, 0);
		// Below 0.3 the lesion counts as treated: its sibling at index 0 is destroyed, the
		// collider removed, and the target scaled to zero and destroyed.
		if (target.localScale.x < 0.3f){
			Destroy(target.transform.parent.GetChild (0).gameObject);
			tool.RemoveCurrentCollider(()=>{
				BlockLayer.Show ("BlockLayer2");
				tool.drager.BackPosition();
				// Slides 7.68 units right with an InBack ease before the tool is destroyed and the
				// popup finishes.
				tool.transform.DOMoveX (7.68f, 0.75f).SetRelative().OnComplete(()=>{
					Destroy(tool.gameObject);
					OnFinished();
				}).SetEase(Ease.InBack);
			},false);
			
			Transform targetParent = target.transform.parent;
			// The parent image fades fully in, then out, with the particle burst at its position.
			targetParent.GetComponent<UnityEngine.UI.Image>().DOFade(1.0f, 0.75f).OnComplete(()=>{
				targetParent.GetComponent<UnityEngine.UI.Image>().DOFade(0, 0.5f);
				particle.transform.position =  targetParent.position;
				particle.Play();
			});
			target.DOScale(Vector3.zero,0.5f).SetEase(Ease.InBack).OnComplete(()=>{
				Destroy(target.gameObject);
			});
		}
	}

	/// <summary>
	/// Passes this popup to RefreshNose so its targetName selects the magnifier, and lifts the
	/// input block shown when the collider was removed.
	/// </summary>
	void OnFinished ()
	{
		Close ();
		CurePageManager.Instance.gameViewController.RefreshNose (this);
		BlockLayer.Remove (0);
	}

	protected override void OnClose ()
	{
		base.OnClose ();
	}
}
