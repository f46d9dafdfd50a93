/*
 * Shows the level map, animates its nodes in, and walks a sign along the road to the clicked level
 * before loading it. Awake shrinks every node to zero, marks the unlocked nodes and places the
 * sign on the current level. Init sets the background and the current marker. If the shared data
 * holds a newly unlocked map, that node stays gray until ShowAnim reveals it with a particle. A
 * click moves the sign node by node through Move, then LoadNextLv saves the level and loads its
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;

public class MapPageViewController : MonoBehaviour
{
	public Transform container;
	public Transform animsContainer;
	public SpriteRenderer bg;
	public Material animMat;

	public Transform roadLvs;
	public Sprite mapStatusGray;
	public Sprite mapStatusUnlocked;
	public Sprite mapStatusCurrent;
	public Sprite mapStatusClick;

	public Transform sign;
	private bool m_HaveUnlockMap;
	/// <summary>
	/// 1-based number of the map level just unlocked, read from sharedData in Init.
	/// </summary>
	private int m_CurrentUnlockMap;
	private int m_CurrentLv;
	private int m_NextLv;

	/// <summary>
	/// Waypoints the sign still has to visit; Move removes them from the front.
	/// </summary>
	private List<Transform> m_PathNodes = new List<Transform> ();

	void Awake(){
		m_CurrentLv = UnlockManager.currentLv;
		// Levels are 1-based while children are 0-based; child 1 of each node is the spot where
		// the sign stands.
		sign.position = roadLvs.GetChild (m_CurrentLv - 1).GetChild (1).position;
		sign.localScale = Vector3.zero;

		for (int l = 0; l < roadLvs.childCount; l++) {
			Transform child = roadLvs.GetChild (l);
			child.localScale = Vector3.zero;
		}

		// The first unlockedMapLevel nodes get the unlocked sprite and an enabled collider so they
		// can be clicked.
		int unlockedMapLevel = UnlockManager.instance.GetUnlockMapLevel ();
		for( int i = 0; i < unlockedMapLevel; i++ ){
			Transform child = roadLvs.GetChild (i);
			child.GetComponent<SpriteRenderer> ().sprite = mapStatusUnlocked;
			child.GetComponent<Collider2D> ().enabled = true;
		}

		// The map starts zoomed to 1.3 and eases back to 1 over two seconds; LoadNextLv zooms it
		// back out to 1.3.
		container.localScale = Vector3.one * 1.3f;
		container.DOScale (1f, 2f);

		AudioManager.Instance.PlayMusic ("Sounds/LV1/raining", 1f, true, false);
	}

	public void Init(){
		bg.sprite = BasePageManager.loadedSprite ["MapPage/bg.jpg"];
		roadLvs.GetChild (UnlockManager.currentLv - 1).GetComponent<SpriteRenderer> ().sprite = mapStatusCurrent;

		if (BasePageManager.sharedData.ContainsKey ("UnlockedMap")) {
			m_CurrentUnlockMap = (int)BasePageManager.sharedData ["UnlockedMap"];
			// Removing the key stops a later Init from playing the unlock effect again.
			BasePageManager.sharedData.Remove ("UnlockedMap");
			m_HaveUnlockMap = true;

			Transform newMapNode = roadLvs.GetChild (m_CurrentUnlockMap - 1);
			newMapNode.GetComponent<SpriteRenderer>().sprite = mapStatusGray;
			// The collider stays off until ShowAnim reveals the node, so the node cannot be
			// clicked early.
			newMapNode.GetComponent<Collider2D> ().enabled = false;
		}
	}

	public IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(0.7f);
		//显示出所有关卡
		for( int i = 0; i < roadLvs.childCount; i++ ){
			Transform child = roadLvs.GetChild (i);
			child.DOScale( 1f, 0.5f ).SetEase (Ease.OutBack);

			AudioManager.Instance.PlaySoundEffect ("UI/button_common");

			yield return new WaitForSeconds (0.1f);
		}

        if (m_HaveUnlockMap)
        {
            Transform child = roadLvs.GetChild(m_CurrentUnlockMap - 1);
            child.GetComponent<SpriteRenderer>().sprite = mapStatusUnlocked;
            child.GetComponent<Collider2D>().enabled = true;

            MapPageManager.Instance.togetherParticle.transform.position = child.GetChild(0).position;
            MapPageManager.Instance.togetherParticle.Play();
			
			AudioManager.Instance.PlaySoundEffect ("UI/shiny");
		}

		AudioManager.Instance.PlaySoundEffect ("UI/show");
		sign.DOScale (1f, 0.4f).SetEase (Ease.OutBack);
	}

	private void OnClick( SpriteLayerInputManager.TouchEvent evt){

		BlockLayer.Show ("BlockLayer2");

		AudioManager.Instance.PlaySoundEffect ("UI/level_button");
		
		// The node's name minus its first character is parsed as the level number, so a name like
		// "x4" gives 4.
		m_NextLv = int.Parse (evt.pointerOnObject.name.Substring (1));

		MapPageManager.Instance.togetherParticle.transform.position = evt.pointerOnObject.transform.GetChild (0).position;
		MapPageManager.Instance.togetherParticle.Play ();

		// A squash and stretch: scale to 1.13 × 0.87, then 0.87 × 1.13, then back to 1, over
		// 0.125, 0.125 and about 0.167 s.
		Sequence bounceSeq = DOTween.Sequence ();
		Vector3 point = Vector3.one;
		float amount = 0.13f;
		float during = 0.5f;
		bounceSeq.Append (evt.pointerOnObject.transform.DOScale (new Vector3(point.x + amount, point.y - amount, 1), during / 4f));
		bounceSeq.Append (evt.pointerOnObject.transform.DOScale (new Vector3(point.x - amount, point.y + amount, 1), during / 4f));
		bounceSeq.Append (evt.pointerOnObject.transform.DOScale (new Vector3(point.x, point.y, 1), during / 3f));
		bounceSeq.Play ();

		if (m_NextLv == m_CurrentLv) {
			
			roadLvs.GetChild (m_NextLv - 1).GetComponent<SpriteRenderer>().sprite = mapStatusClick;
			LoadNextLv ();
		} else {
			
			// Example: going from level 2 to level 5 visits nodes 2, 3, 4 and 5. Going from 5 to 2
			// reverses that list, so the sign first touches its own node and then walks back.
			int start = Mathf.Min (m_CurrentLv, m_NextLv);
			int end = Mathf.Max (m_CurrentLv, m_NextLv);
			m_PathNodes.Clear ();
			for( int i = start - 1; i < end; i++ ){
				Transform pathNode = roadLvs.GetChild(i).GetChild (1);
				m_PathNodes.Add (pathNode);
			}

			if( m_NextLv < m_CurrentLv ){
				m_PathNodes.Reverse ();
			}

			roadLvs.GetChild (m_CurrentLv - 1).GetComponent<SpriteRenderer>().sprite = mapStatusUnlocked;
			StartCoroutine (Move ());
		}
	}

	/// <summary>
	/// Moves the sign to the next waypoint at 0.5 s per unit of distance, then starts itself again
	/// for the waypoint after it. When the list is empty, it records the new level and loads it.
	/// </summary>
	IEnumerator Move(){
		if (m_PathNodes.Count > 0) {
			Transform nextNode = m_PathNodes [0];
			m_PathNodes.RemoveAt (0);
			sign.DOKill ();
			float distance = Vector2.Distance (nextNode.position, sign.position);
			yield return sign.DOMove (nextNode.position, distance * 0.5f).SetEase(Ease.Linear).WaitForCompletion();
			StartCoroutine (Move ());
		} else {
			m_CurrentLv = m_NextLv;
			roadLvs.GetChild (m_NextLv - 1).GetComponent<SpriteRenderer>().sprite = mapStatusClick;
			LoadNextLv ();
		}
	}
	
	private void LoadNextLv ()
    {
		// Level numbers 2 to 6 map to their scene names; any other value falls back to Level1.
		string levelName = "Level1";

        if (m_NextLv == 2)
        {
            levelName = "Level2";
        }
        else if (m_NextLv == 3)
        {
            levelName = "Level3";
        }
        else if (m_NextLv == 4)
        {
            levelName = "Level4";
        }
        else if (m_NextLv == 5)
        {
            levelName = "Level5";
        }
        else if (m_NextLv == 6)
        {
            levelName = "Level6";
        }

        UnlockManager.currentLv = m_NextLv;
        UnlockManager.instance.SaveCurrentlv();

        container.DOScale (1.3f, 3f);
		AudioManager.Instance.StopMusicByPath("Sounds/LV1/raining");
        Loading.Create(levelName, 1.0f);
	}

	/// <summary>
	/// The map listens for the unlock event only while it is enabled.
	/// </summary>
	void OnEnable(){
		Messenger.AddListener ("event_unlock_level", OnUnlockAllLevel);
	}

	void OnDisable(){
		Messenger.RemoveListener ("event_unlock_level", OnUnlockAllLevel);

	}

	/// <summary>
	/// Reapplies the unlocked sprites and colliders when the unlock event arrives while the map is
	/// open.
	/// </summary>
	private void OnUnlockAllLevel(){
		int unlockedMapLevel = UnlockManager.instance.GetUnlockMapLevel ();
		for (int i = 0; i < unlockedMapLevel; i++) {
			Transform child = roadLvs.GetChild (i);
			// The level the sign stands on keeps its current-level marker.
			child.GetComponent<SpriteRenderer> ().sprite = i == m_CurrentLv - 1 ? mapStatusCurrent : mapStatusUnlocked;
			child.GetComponent<Collider2D> ().enabled = true;
		}
	}
}
