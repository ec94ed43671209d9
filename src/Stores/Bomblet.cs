/*
 * Simulates one dropped submunition with its own integrator instead of a Rigidbody. Each fixed
 * step it applies gravity and a light drag, then casts a ray over that step's path. On the nearest
 * hit that is not the ownship it applies damage, spawns the ground effect, triggers a splash
 * explosion and destroys itself. Its position is kept in world coordinates and mapped to the
 * transform with ToUnitySpace.
 */
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Targeting;
using Falcon.UniversalAircraft;
using Falcon.World;
using UnityEngine;

namespace Falcon.Stores
{
    /// <summary>
    /// A submunition of a cluster store, on the Resources prefab "Stores/_Bomblet". It stays
    /// disabled under its carrier until Launch; then it falls ballistically in world space and on
    /// impact deals the parent warhead's impact and splash damage.
    /// </summary>
    public class Bomblet : MonoBehaviour
    {
        private const float MaxLifetime = 60f;
        /// <summary>
        /// A ray-hit buffer shared by all bomblets; it is filled and read within a single
        /// FixedUpdate call, and hits beyond eight are dropped.
        /// </summary>
        private static readonly RaycastHit[] hits = new RaycastHit[8];
        private static bool isRegistered;

        private StoreData parentData;
        private Target ownship;
        /// <summary>
        /// World-space position, kept apart from the transform and converted with ToUnitySpace
        /// whenever the transform moves.
        /// </summary>
        private Vector3 position;
        private Vector3 velocity;
        private float age;
        private bool isLaunched;

        /// <summary>
        /// Releases the bomblet at a world-space position with the given velocity. It leaves its
        /// carrier, which is destroyed later.
        /// </summary>
        public void Launch(StoreData parentData, Target ownship, Vector3 worldPosition, Vector3 velocity)
        {
            this.parentData = parentData;
            this.ownship = ownship;
            this.velocity = velocity;
            position = worldPosition;
            // Detaching lets the bomblet outlive its carrier, and the scale reset drops any scale
            // it inherited from the carrier's hierarchy.
            transform.SetParent(null);
            transform.localScale = Vector3.one;
            transform.position = worldPosition.ToUnitySpace();
            isLaunched = true;
        }

        private void FixedUpdate()
        {
            if (!isLaunched)
            {
                return;
            }

            float dt = Time.fixedDeltaTime;
            age += dt;
            // Drag removes 5% of the velocity per second, e.g. 0.1% in a 0.02 s step.
            velocity += Physics.gravity * dt;
            velocity -= velocity * (0.05f * dt);
            Vector3 step = velocity * dt;
            Vector3 origin = position.ToUnitySpace();
            int mask = LayerIDs.Aircraft.Mask | LayerIDs.Hitbox.Mask | LayerIDs.Terrain.Mask | LayerIDs.Building.Mask;
            // The ray starts at the position before this step and covers exactly this step's
            // travel, so a fast bomblet cannot pass through a thin collider between steps.
            int count = Physics.RaycastNonAlloc(origin, step.normalized, hits, step.magnitude, mask);

            int nearest = -1;
            for (int i = 0; i < count; i++)
            {
                // Hits on the launching aircraft's own Rigidbody are ignored, so a bomblet does
                // not strike its carrier on release.
                bool isOwn = ownship != null && hits[i].rigidbody != null && hits[i].rigidbody == ownship.Rigidbody;
                if (!isOwn && (nearest < 0 || hits[i].distance < hits[nearest].distance))
                {
                    nearest = i;
                }
            }

            if (nearest >= 0)
            {
                Explode(hits[nearest]);
                return;
            }

            position += step;
            transform.position = position.ToUnitySpace();
            // LookRotation needs a non-zero direction, so the rotation is left unchanged below 0.1
            // m/s.
            if (velocity.sqrMagnitude > 0.01f)
            {
                transform.rotation = Quaternion.LookRotation(velocity);
            }

            // After 60 s without a hit, the bomblet is removed without dealing any damage.
            if (age > MaxLifetime)
            {
                Destroy(gameObject);
            }
        }

        private void Explode(RaycastHit hit)
        {
            WarheadProperties warhead = parentData.Warhead;
            string weapon = parentData.Store.DisplayName;
            // Impact damage reaches only a Damageable on the hit collider or one of its parents;
            // the splash damage is applied either way.
            Damageable damageable = hit.collider.GetComponentInParent<Damageable>();
            if (damageable != null)
            {
                damageable.ApplyDamageFromImpact(new DamageSource(warhead.ImpactDamage, warhead.ImpactPenetration, 0, 0,
                    ownship, hit.collider, hit.point, true, weapon));
            }

            if (parentData.HasEffects)
            {
                Instantiate(Resources.Load(parentData.Effects.Ground), hit.point, Quaternion.identity);
            }

            Explosion.Trigger(new Explosion(hit.point, warhead.Force, warhead.BlastRadius),
                new DamageSource(warhead.SplashDamage, warhead.SplashPenetration, 30, 2, ownship, null, hit.point, true, weapon));
            // Destroy takes effect at the end of the frame, so clearing the flag stops a second
            // fixed step in the same frame from exploding again.
            isLaunched = false;
            Destroy(gameObject);
        }

        /// <summary>
        /// Registers the "Stores/_Bomblet" prefab (a disabled Bomblet) once. Called by the start and by
        /// StoresLoader.
        /// </summary>
        public static void RegisterPrefab()
        {
            if (isRegistered)
            {
                return;
            }

            isRegistered = true;
            GameObject prefab = new GameObject("_Bomblet");
            prefab.layer = LayerIDs.Weapon.ID;
            prefab.transform.SetParent(AircraftPrefabs.Holder, false);
            // The component is disabled on the template, so the template itself never runs
            // FixedUpdate.
            prefab.AddComponent<Bomblet>().enabled = false;
            Resources.Register("Stores/_Bomblet", prefab);
        }
    }
}
