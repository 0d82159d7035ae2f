/*
 * Starts two particle effects on request; the burst also emits 400 particles at once when played.
 */
using UnityEngine;

public class LevelUpAnimation : MonoBehaviour 
{
    public ParticleSystem simmerSystem;
    public ParticleSystem burstSystem;

    public void PlayBurst () 
    {
        burstSystem.Play();
        burstSystem.Emit(400);
	}

    public void PlaySimmer()
    {
        simmerSystem.Play();
    }
}
