using UnityEngine;

namespace Falcon.Effects
{
    /// <summary>
    /// The flame and smoke of a rocket motor: Fire plays every particle system below it and starts
    /// its trails; Stop stops them, letting the smoke fade.
    /// </summary>
    public class MissileMotorFX : MonoBehaviour
    {
        /// <summary>True between Fire and Stop.</summary>
        public bool IsFiring { get; private set; }

        /// <summary>Lights the motor effects.</summary>
        public void Fire()
        {
            IsFiring = true;
            foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
            {
                particles.Play();
            }

            foreach (FalconTrail trail in GetComponentsInChildren<FalconTrail>())
            {
                trail.SetEmitting(true);
            }
        }

        /// <summary>Puts the motor effects out.</summary>
        public void Stop()
        {
            IsFiring = false;
            foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
            {
                particles.Stop();
            }

            foreach (FalconTrail trail in GetComponentsInChildren<FalconTrail>())
            {
                trail.SetEmitting(false);
            }
        }
    }
}
