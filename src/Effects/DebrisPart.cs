/*
 * Counts down a debris piece's lifetime and spawns one impact particle effect when the piece hits
 * anything that is not water. When time runs out, any trail is unparented, set to destroy itself
 * when finished and stopped emitting. The debris object is then destroyed. Impacts are limited to
 * one per second, and the soft or hard effect is chosen from the material library.
 */
using Falcon.World;
using UnityEngine;

namespace Falcon.Effects
{
    public class DebrisPart : MonoBehaviour
    {
        public FalconTrail Trail;
        public float TimeToLive = 10f;
        private float lastImpactTime = -100f;
        
        private void Update()
        {
            // The field itself counts down, so code that raises TimeToLive later extends the
            // remaining life.
            TimeToLive -= Time.deltaTime;
            if (TimeToLive <= 0f)
            {
                if (Trail != null)
                {
                    // Unparented first so that destroying the debris does not take the trail with
                    // it; the trail can fade out on its own.
                    Trail.transform.SetParent(null);
                    Trail.DestroyWhenFinished = true;
                    Trail.SetEmitting(false);
                }
                Destroy(gameObject);
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            const float interval = 1f;
            // The timestamp is set even for water hits, so a water contact also blocks impacts for
            // the next second.
            if ((Time.time - lastImpactTime) < interval)
            {
                return;
            }

            // Loaded from Resources on each accepted hit; an asset named GameMaterials must exist
            // in a Resources folder.
            MaterialLibrary mlib = Resources.Load<MaterialLibrary>("GameMaterials");
            PhysicMaterial material = collision.collider.sharedMaterial;
            if (!mlib.IsWater(material))
            {
                Vector3 position = collision.contacts[0].point;
                if (mlib.IsGround(material))
                {
                    ParticleSystem particles = Resources.Load<ParticleSystem>("Effects/Collision/CollisionImpactSoft");
                    // The spawned effect is neither parented nor destroyed here.
                    Object.Instantiate(particles, position, Quaternion.identity).Play();
                }
                else
                {
                    ParticleSystem particles = Resources.Load<ParticleSystem>("Effects/Collision/CollisionImpactHard");
                    Object.Instantiate(particles, position, Quaternion.identity).Play();
                }
            }

            lastImpactTime = Time.time;
        }
    }
}
