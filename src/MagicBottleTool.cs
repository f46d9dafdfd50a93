/*
 * Plays a pour effect. PourTo starts looping drink music, shows the particle and jumps it to the
 * given point in 0.7 s. After a separate 1.5 s scale tween, it stops the particle and the music.
 */
using UnityEngine;
using DG.Tweening;

public class MagicBottleTool : MonoBehaviour
{
    public Transform pourParticle;

    void Start()
    {
        
    }

    public void PourTo(Vector3 position) 
    {
        AudioManager.Instance.PlayMusic("Sounds/LV1/drink", 1, true, false);
        pourParticle.gameObject.SetActive(true);
        pourParticle.transform.DOScale(new Vector3(2, 0.8f, 0.8f), 1.5f).OnComplete(()=> 
        {
            pourParticle.GetComponent<ParticleSystem>().Stop();
            AudioManager.Instance.StopMusicByPath("Sounds/LV1/drink");
        });
        pourParticle.DOJump(position, 1, 1, 0.7f);

    }
    
    void Update()
    {
        
    }
}
