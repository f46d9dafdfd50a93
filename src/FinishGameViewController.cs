/*
 * Plays the finish page's closing story after a short delay and then reports the level as
 * complete. ShowStory subscribes to the story's end event. That handler runs the caller's callback
 * and then OnGameDone, which hands over to the page manager's SetLevelComplete. With debugTest
 * set, the callback runs at once, the story never starts, and OnGameDone is not reached through
 * this path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;
using UnityEngine.UI;

using Spine.Unity;
using Bone2D;

public class FinishGameViewController : BaseView
{
    [Space]
    public AudioClip bgm;

	public Level6Story story;

    public Armature mainArmature;

    public bool debugTest;

    // Use this for initialization
    void Start()
    {
    }
		
	public void ShowStory( Action callBack ){
		
		// The 0.1 second delay pushes the sound, the subscription and the story start into a later
		// frame.
		StartCoroutine( DelayCallBack( 0.1f, ()=> {
			
			AudioManager.Instance.PlaySoundEffect( "UI/RopeSwing", 1f, 0 );

			story.OnStoryEnd += ()=>{

				callBack.Invoke();
				OnGameDone();
			};

            if (debugTest)
            {
                callBack.Invoke();
            }
            else {
                story.StartStory();
            }
        }));
	}

    protected override void PreLoadComplete()
    {
        base.PreLoadComplete();

    }

    void ShowMagicParticle(){
		Transform magicParticleOri = Resources.Load<Transform>("MagicParticle");
		Transform magicParticle = Instantiate (magicParticleOri);
		magicParticle.gameObject.SetActive (true);
    }

	public void OnGameDone(){
		
		FinishPageManager.Instance.SetLevelComplete ();
		
	}
		
	/// <summary>
	/// Runs the callback after the given number of seconds and skips it when it is null; it only
	/// runs when started with StartCoroutine.
	/// </summary>
	IEnumerator DelayCallBack( float delay, Action callBack ){
		
		yield return new WaitForSeconds (delay);
		if (callBack != null) {
			callBack ();
		}
	}
}
