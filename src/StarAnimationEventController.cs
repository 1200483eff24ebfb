/*
 * Emits a burst of particlesToEmit star particles, 100 by default, when called.
 */
using UnityEngine;

public class StarAnimationEventController : MonoBehaviour
{
    public ParticleSystem starPS;
    public int particlesToEmit = 100;

    public void PlayParticleSystem()
    {
        starPS.Emit(particlesToEmit);
    }

}
