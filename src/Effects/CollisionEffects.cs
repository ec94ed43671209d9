/*
 * Spawns impact particles at every contact point while this body keeps touching something fast
 * enough. Awake creates two particle systems once, as children, and they are reused for every
 * impact. For each contact, the material library judges the other collider's physics material and
 * picks the hard or the ground system. That system is moved to the contact and emits a fixed
 * count. One shared timestamp allows at most one round of bursts per EffectDelay seconds.
 */
using Falcon.World;
using UnityEngine;

namespace Falcon.Effects
{
    public class CollisionEffects : MonoBehaviour
    {
        [SerializeField] private ParticleSystem groundImpactPrefab;
        [SerializeField] private int groundEmitCount = 1;
        [Space]
        
        [SerializeField] private ParticleSystem hardImpactPrefab;
        [SerializeField] private int hardEmitCount = 5;
        [Space]
        
        [SerializeField] private MaterialLibrary materialLibrary;
        
        private ParticleSystem groundImpact;
        private ParticleSystem hardImpact;
        
        private float lastCollisionTime = float.MinValue;
        private const float EffectDelay = 0.33f;

        private void Awake()
        {
            // Made once and kept, so each impact only moves an existing system and emits from it.
            groundImpact = Instantiate(groundImpactPrefab, transform, false);
            hardImpact = Instantiate(hardImpactPrefab, transform, false);
        }

        private void OnCollisionStay(Collision collision)
        {
            // A squared speed below 5 means a relative speed under about 2.24 (the square root of
            // 5), so slow scrapes make no particles.
            if (collision.relativeVelocity.sqrMagnitude < 5f || Time.time - lastCollisionTime < EffectDelay)
            {
                return;
            }
                
            // Set before the loop, so all contacts of this call share one round, and the next
            // round waits 0.33 s.
            lastCollisionTime = Time.time;

            foreach(ContactPoint contact in collision.contacts) 
            {
                if (materialLibrary.IsHard(contact.otherCollider.sharedMaterial))
                {
                    // Emit spawns at the system's current transform, so the system is turned and
                    // placed before each burst.
                    hardImpact.transform.forward = contact.normal;
                    hardImpact.transform.position = contact.point;
                    hardImpact.Emit(hardEmitCount);
                    continue;
                }
                
                groundImpact.transform.forward = contact.normal;
                groundImpact.transform.position = contact.point;
                groundImpact.Emit(groundEmitCount);
            }
        }
    }
}
