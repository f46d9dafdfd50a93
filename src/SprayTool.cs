/*
 * Exposes Play, which starts the assigned particle system, for example from a UI event.
 */
using UnityEngine;

public class SprayTool : MonoBehaviour
{
    public ParticleSystem particle;

    void Start()
    {

    }

    public void Play()
    {
        particle.Play();
    }

    void Update()
    {

    }
}
