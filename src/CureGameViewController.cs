/*
 * Runs a nose-treatment minigame: a story plays first, then ShowMia reveals the scene and sets
 * _isGameStart, after which Update plays a cough sound every 12 seconds until OnGameDone. Each
 * OnToolNHover handler receives a CollisionTriggerTool whose currentCollider is the spot being
 * treated. The handler animates the tool onto that spot, removes the collider, and finishes
 * through SetToolDone. SetToolDone counts the completed entries in tools and either unlocks the
 * next tool or, at five, ends the level through CurePageManager. Several handlers block input with
 * BlockLayer while a tween runs and lift the block in that tween's completion callback.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using Bone2D;
using System;

public class CureGameViewController : BaseView
{
	[Space]
	public AudioClip bgm;
	public Level3Story story;
	public Armature mainArmature;

	[Space]
	public Transform container;
	[Space]
	public UIToolCompleteCheck[] tools;
	public bool debugTest;
	[Space]
	public GameObject gameBg;
	[Space]
	public Armature bigNose;

	public GameObject bugs;
	[Space]
	public TweezerPlate plate;

	/// <summary>
	/// Seconds since the last cough; Update resets it to zero once it reaches 12.
	/// </summary>
	private float _painfulTick;
	/// <summary>
	/// Both flags gate Update: nothing ticks before ShowMia or after OnGameDone.
	/// </summary>
	private bool _isGameDone;
	private bool _isGameStart;

	private void Start ()
	{
	}

	/// <summary>
	/// Waits 0.1 s, then subscribes callBack to the story's end. With debugTest set, it calls
	/// callBack at once instead of starting the story.
	/// </summary>
	public void ShowStory(Action callBack){
		StartCoroutine(DelayCallBack(0.1f,()=>{
			AudioManager.Instance.PlaySoundEffect ("UI/RopeSwing", 1.0f, 0.0f);
			story.OnStoryEnd += ()=>{
				callBack ();
			};
			if (debugTest){
				callBack ();
			}else{
				story.StartStory();
			}
		}));
	}

	/// <summary>
	/// Starting the game here also starts the cough timer in Update.
	/// </summary>
	public void ShowMia(){
		_isGameStart = true;
		gameBg.SetActive(true);
		mainArmature.gameObject.SetActive(true);
	}

	protected override void PreLoadComplete(){
		base.PreLoadComplete ();
	}

	/// <summary>
	/// Reveals the first child of the hit object and removes the collider. When the removal
	/// callback runs, this tool is destroyed and tools[0] is shown with a hand tip from it to the
	/// target for 4 s. Meanwhile the nose is tinted white, scaled up with an overshoot, and the
	/// bugs appear.
	/// </summary>
	public void OnTool0Hover(CollisionTriggerTool tool){
		Transform target = tool.currentCollider.transform;
		target.GetChild (0).gameObject.SetActive (true);
		tool.RemoveCurrentCollider(()=>{
			tool.SetDragEnable(false);
			tool.drager.enabled = false;
			Destroy(tool.gameObject);
			tools [0].gameObject.SetActive (true);
			CurePageManager.Instance.uiController.ShowHandTip (tools [0].transform.position, target.position, 1.5f);

			StartCoroutine (DelayCallBack (4.0f, ()=>{
				CurePageManager.Instance.uiController.HideHandTip ();
			}));
		}, false);
		AudioManager.Instance.PlaySoundEffect ("Sounds/LV3/opennose", 1.0f, 0.0f);
		bigNose.color = Color.white;
		bigNose.transform.DOScale (Vector3.one, 0.7f).SetEase (Ease.OutBack);
		bugs.gameObject.SetActive (true);
		// backDuring is zeroed only around this BackPosition call and restored to 0.5 so later
		// returns keep their normal duration.
		tool.drager.backDuring = 0.0f;
		tool.drager.BackPosition ();
		tool.drager.backDuring = 0.5f;
	}
	public void OnTool1Hover(CollisionTriggerTool tool){
		BlockLayer.Show ("BlockLayer2");

		tool.enabled = false;
		tool.SetDragEnable (false);
		Transform target =  tool.currentCollider.transform;
		ParticleSystem par = target.GetComponentInChildren<ParticleSystem> ();
		// Offset from the tool's trigger point to the collider, with z dropped; used with
		// SetRelative so the trigger point lands on the collider. Example: collider (2,1,0) and
		// trigger (1.5,0.4,-1) give p (0.5,0.6,0).
		Vector3 p = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
		p.z = 0;

		AudioManager.Instance.PlaySoundEffect ("Sounds/LV3/waternose", 1.0f, 0.0f);

		mainArmature.animIndex = 1;
		// Shakes for 5 s. Only afterwards does it unblock input, return the tool, destroy the
		// particle and remove the collider. It then fades the snot slot to clear and marks the
		// tool done when its return tween ends.
		tool.transform.DOShakeScale (5.0f, 0.1f, 5, 60,false).SetEase(Ease.Linear).OnComplete(()=>{
			BlockLayer.Remove(0);
			tool.enabled = true;
			tool.SetDragEnable (true);
			tool.drager.BackPosition();
			Destroy(par.gameObject);
			tool.RemoveCurrentCollider(()=>{
				Slot s = bigNose.transform.Find("slots").Find("snot").GetComponent<Slot>();

				DOTween.To(()=>s.color, (c)=>s.color = c, Color.clear, 0.5f);
				tool.drager.OnTweenOverAction += (UGUIDrag obj)=>{
					SetToolDone(tool.gameObject);
				};
			},true);
		});
		// Runs alongside the shake; the particle starts once the 0.5 s move arrives.
		tool.transform.DOMove (p + new Vector3(-0.0f, 0f,0),0.5f).SetRelative().OnComplete (()=>{
			par.Play();
		});
	}
	/// <summary>
	/// Moves the tool onto the target with its reticle shown. It then pulses scale ×1.1 for 10 yoyo
	/// loops of 0.15 s (1.5 s) and opens the nose popup. Input is restored right after the popup
	/// opens; the tool is only marked done from the popup's OnFinished.
	/// </summary>
	public void OnTool2Hover(CollisionTriggerTool tool){
		BlockLayer.Show ("BlockLayer2");

		tool.enabled = false;
		tool.SetDragEnable (false);
		Transform target =  tool.currentCollider.transform;
		Transform reticle = tool.transform.GetChild(0).GetChild(0);
		reticle.gameObject.SetActive (true);

		AudioManager.Instance.PlaySoundEffect ("Level3/detected", 1.0f, 0.0f);
		tool.transform.DOMove (target.transform.position,0.5f).OnComplete(()=>{
			tool.transform.DOScale (tool.transform.localScale * 1.1f, 0.15f).SetLoops(10,LoopType.Yoyo).SetEase(Ease.InOutSine).OnComplete(()=>{
				var invitationPage = CurePageManager.Instance.uiController.ShowNosePopup(tool.transform);
				invitationPage.OnFinished += ()=>{
					CurePageManager.Instance.quanpingsmallParticle.transform.position = target.transform.position;
					CurePageManager.Instance.quanpingsmallParticle.Play();
					AudioManager.Instance.PlaySoundEffect("UI/shiny", 1.0f, 0.0f);
					SetToolDone(tool.gameObject);
				};
				tool.enabled = true;
				tool.SetDragEnable(true);
				tool.drager.BackPosition();

				BlockLayer.Remove(0);
			});
		});
	}

	/// <summary>
	/// Jumps the trigger point onto the hole and opens the left popup for "Hole_L", otherwise the
	/// right one. targetName is stored so RefreshNose later knows which magnifier to clear.
	/// </summary>
	public void OnTool3Hover(CollisionTriggerTool tool){
		BlockLayer.Show ("BlockLayer2");

		tool.enabled = false;
		tool.SetDragEnable (false);
		Transform target =  tool.currentCollider.transform;

		Vector3 p = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
		p.z = 0;

		tool.transform.DOJump (p, 0.5f, 1 ,0.5f).SetRelative().OnComplete (()=>{
			BlockLayer.Remove(0.1f);
			CureNosePopupController noseController;
			if ("Hole_L" == target.name){
				noseController = BasePopUp.Show<CureNosePopupController> ("CureLeftNosePopup", tool.transform);
			}else{
				noseController = BasePopUp.Show<CureNosePopupController> ("CureRightNosePopup", tool.transform);
			}
			noseController.targetName = target.name;

			tool.RemoveCurrentCollider(()=>{},true);
		}); 
	}
	/// <summary>
	/// Called from the popup's OnFinished. It clears the matching magnifier slot with a particle
	/// burst and re-enables the tool on tools[2]. That tool is marked done only once no target
	/// colliders remain; otherwise it returns and can be dragged to the remaining hole.
	/// </summary>
	public void RefreshNose(CureNosePopupController controller){
		Slot magnifier;
		Transform slots = bigNose.transform.Find ("slots");
		if ("Hole_L" == controller.targetName){
			 magnifier = slots.Find ("Magnifier_L").GetComponent<Slot>();
		}else{
			magnifier = slots.Find ("Magnifier_R").GetComponent<Slot>();
		}
		magnifier.displayIndex = -1;
		CurePageManager.Instance.quanpingsmallParticle.transform.position = magnifier.transform.position;
		CurePageManager.Instance.quanpingsmallParticle.Play();

		CollisionTriggerTool tool = tools [2].GetComponent<CollisionTriggerTool> ();
		tool.SetDragEnable (true);
		tool.drager.BackPosition ();

		if (tool.targetColliderCount == 0) {
			tool.drager.OnTweenOverAction += (UGUIDrag obj)=>{
				SetToolDone(tool.gameObject);
			};
		}
	}

	/// <summary>
	/// Moves the tweezer onto the bug, 0.25 above its collider, and plays grab animation 1. It then
	/// removes the collider and plays a kill sound. The bug's sprite is carried onto the plate,
	/// after which the tweezer is reset and the view zooms out.
	/// </summary>
	public void OnTool4Hover(CollisionTriggerTool tool){
		tool.enabled = false;
		tool.SetDragEnable (false);
		Transform target =  tool.currentCollider.transform;

		Vector3 p = tool.currentCollider.transform.position - tool.drager.triggerPos.transform.position;
		p.z = 0;
		p.y += 0.25f;
		tool.transform.DOMove(p,0.3f).SetRelative().OnComplete (()=>{
			SpriteRenderer render = tool.currentCollider.GetComponent<SpriteRenderer> ();
			Armature arm = tool.transform.GetChild (0).GetComponent<Armature> ();
			arm.PlayAnimationByIndex (1,()=>{
				AudioManager.Instance.PlaySoundEffect ("UI/tweezer", 1.0f, 0.0f);
				tool.RemoveCurrentCollider(()=>{
				},true);
				if(tool.targetColliderCount < 2){
				}
				// Random.Range with ints excludes the upper bound, so this picks "kill1" or
				// "kill2".
				string name = "Sounds/LV3/kill" + UnityEngine.Random.Range (1, 3);
				AudioManager.Instance.PlaySoundEffect (name, 1.0f, 0.0f);
				Destroy(target.GetComponent<AudioSource>());
				TweezerLogic logic = arm.GetComponent<TweezerLogic>();
				logic.AddItem (render.sprite);
				plate.Show (()=>{
					plate.AddToPlateAndHide (tool.GetComponent<RectTransform>(), ()=>{
						BlockLayer.Remove (0.0f);
						tool.drager.backDuring = 0.0f;
						// Removing before adding keeps a single OnTweezerTweenOverAction
						// subscription however many bugs are picked. Without it, each pick would
						// add another handler.
						tool.drager.OnTweenOverAction -= OnTweezerTweenOverAction;
						tool.drager.OnTweenOverAction += OnTweezerTweenOverAction;
						tool.drager.BackPosition ();
						tool.drager.backDuring = 0.5f;
						tool.enabled = true;
						logic.ClearItem ();
						arm.animIndex = 0;
						ZoomOut();
					});
				});
			});
			// Input is blocked from the start of the grab animation until the plate callback
			// removes the block.
			BlockLayer.Show ("BlockLayer2");
		});
	}

	/// <summary>
	/// Runs when the tweezer's return tween ends. It re-enables the tool, or, when no bugs remain,
	/// marks it done and disables it for good.
	/// </summary>
	void OnTweezerTweenOverAction (UGUIDrag drager)
	{
		CollisionTriggerTool tool = drager.GetComponent<CollisionTriggerTool> ();
		tool.enabled = true;
		tool.SetDragEnable (true);
		if (tool.targetColliderCount == 0) {
			SetToolDone(tool.gameObject);
			tool.enabled = false;
			tool.SetDragEnable (false);
		}
	}

	/// <summary>
	/// Each call lowers the slot's alpha by 0.01, so clearing a fully opaque slot takes about 90
	/// calls down to the 0.1 cutoff. At that point the slot snaps to 0 and the collider is removed.
	/// </summary>
	public void OnTool5Hover(CollisionTriggerTool tool){
		Armature arm1 = tool.transform.GetChild (0).GetComponent<Armature> ();

		arm1.animIndex = 1;
		Slot s = tool.currentCollider.GetComponent<Slot> ();
		Color c = s.color;
		c.a -= 0.01f;
		if (c.a <= 0.1f) {
			c.a = 0.0f;
			Destroy(tool.currentCollider.transform.GetChild (1).gameObject);
			tool.RemoveCurrentCollider(()=>{
				tool.drager.BackPosition();
				tool.drager.OnTweenOverAction += (UGUIDrag obj)=>{
					tool.StopSounds();
					mainArmature.animIndex = 2;
					bigNose.transform.DOScale(Vector3.zero,0.7f).SetEase(Ease.InBack).OnComplete(()=>{
						Destroy(bigNose.gameObject);
						SetToolDone(tool.gameObject);
					});
				};
			},false);
			// Fraction of colliders cleared; with 4 in total and 3 still targeted this is 0.25.
			float pp = (float)(tool.totalColliderCount - tool.targetColliderCount) / (float)tool.totalColliderCount;
			Messenger.DispatchEvent<string, float>("event_set_progress_indicator_progress", tool.name, pp);
			CurePageManager.Instance.quanpingsmallParticle.transform.position = s.transform.position;
			CurePageManager.Instance.quanpingsmallParticle.Play();
			AudioManager.Instance.PlaySoundEffect ("UI/shiny", 1.0f, 0.0f);
		}
		s.color = c;
	}

	/// <summary>
	/// Body and head zooms both scale the container to 1.8 over 0.4 s, with different offsets;
	/// ZoomOut restores scale 1 at the origin.
	/// </summary>
	public void ZoomInBody(){
		container.DOScale (1.8f, 0.4f).SetEase(Ease.OutQuart);
		container.DOLocalMove(new Vector3(-0.71f, -0.2f,0), 0.4f).SetEase(Ease.OutQuart);
	}

	public void ZoomInHead(Action callBack = null){
		container.DOScale (1.8f, 0.4f).SetEase(Ease.OutQuart);
		container.DOLocalMove(new Vector3(-0.50f, -2.6f,0), 0.4f).SetEase(Ease.OutQuart).OnComplete(()=>{
				if (callBack != null){
					callBack();
				}
			});
	}

	public void ZoomOut(Action callBack = null){
		container.DOScale (1.0f, 0.4f).SetEase(Ease.OutQuart);
		container.DOLocalMove(Vector3.zero, 0.4f).SetEase(Ease.OutQuart).OnComplete(()=>{
				if (callBack != null){
					callBack();
				}
			});
	}

	/// <summary>
	/// Disables dragging, then after 0.7 s plays the done sound and flies a star image from the
	/// tool. After 1.0 s it sends OnComplete and counts tools reporting Complete. Tools unlock in
	/// array order: after the third completion count is 3, so tools[3] becomes touchable. At 5 the
	/// level ends 2.5 s later, with input blocked meanwhile.
	/// </summary>
	private void SetToolDone(GameObject t){
		CollisionTriggerTool tool = t.GetComponent<CollisionTriggerTool> ();
		if (tool){
			tool.SetDragEnable (false);
		}
		Image img = t.GetComponent<Image> ();
		if (img){
			img.raycastTarget = true;
		}
		StartCoroutine (DelayCallBack (0.7f, ()=>{
			AudioManager.Instance.PlaySoundEffect ("UI/tool_done", 1.0f, 0.0f);
			Transform StarAnimImagePrefab = Resources.Load<Transform>("StarAnimImage");
			Transform StarAnimImage = Instantiate<Transform>(StarAnimImagePrefab);
			StarAnimImage.DOMove(t.transform.position + new Vector3(0.2f,0,0), 0.5f).SetDelay(0.5f).OnComplete(()=>{
				Destroy(StarAnimImage.gameObject);
			});
			CurePageManager.Instance.quanpingParticle.Play();
		}));

		StartCoroutine(DelayCallBack (1.0f, ()=>{
			t.SendMessage("OnComplete");
			int count = 0;
			foreach (var item in tools) {
				if (item.Complete){
					count ++;
				}
			}
			Debug.Log ("doneCount: " + count);
			if (count == 5){
				AudioManager.Instance.PlaySoundEffect ("Vo/50", 1.0f, 0.0f);
				BlockLayer.Show ("BlockLayer2");
				StartCoroutine (DelayCallBack(2.5f, ()=>{
					OnGameDone();
					BlockLayer.Remove(0.0f);
				}));
			} else {
				UIToolCompleteCheck target = tools[count];
				target.SetTouchEnable(true);
			}
		}));
	}

	/// <summary>
	/// Loads the MagicParticle prefab from Resources and spawns an active instance.
	/// </summary>
	private void ShowMagicParticle(){
		Transform p = Resources.Load<Transform> ("MagicParticle");
		Transform b = Instantiate<Transform> (p);
		b.gameObject.SetActive (true);
	}

	public void OnGameDone(){
		_isGameDone = true;
		CurePageManager.Instance.SetLevelComplete();
	}

	public void Update(){
		if (_isGameDone){
			return;
		}
		if (!_isGameStart){
			return ;
		}
		_painfulTick += Time.deltaTime;
		if (_painfulTick >= 12){
			_painfulTick = 0;
			AudioManager.Instance.PlaySoundEffect ("Sounds/LV3/cough", 1.0f, 0.0f);
		}
	}

	/// <summary>
	/// Shared delay helper; a null callBack just ends the coroutine.
	/// </summary>
	private IEnumerator DelayCallBack(float delay, Action callBack){
		yield return new WaitForSeconds(delay);
		if (callBack != null){
			callBack();
		}

	}
}
