using Falcon.Constants;
using Falcon.Damage;
using UnityEngine;

namespace Falcon.Weapons
{
    /// <summary>
    /// A pooled object that can be told whether it is in use.
    /// </summary>
    public interface IBufferable
    {
        /// <summary>
        /// True while the object is in use and must not be handed out again.
        /// </summary>
        bool GetIsActive();
    }

    /// <summary>
    /// One pooled bullet of Bullet2Manager. It flies under its share of gravity, hits the first
    /// collider on its layers other than its shooter's, damages that collider's Damageable (and
    /// bursts with splash damage when it has a radius) and goes back to the pool; it also returns
    /// after its time to live.
    /// </summary>
    public class Bullet2 : MonoBehaviour, IBufferable
    {
        private static readonly RaycastHit[] hits = new RaycastHit[16];

        /// <summary>
        /// Layers a bullet hits.
        /// </summary>
        public static int HitMask => LayerIDs.Aircraft.Mask | LayerIDs.Hitbox.Mask | LayerIDs.Terrain.Mask | LayerIDs.Building.Mask | LayerIDs.Water.Mask;

        public Vector3 Velocity { get; private set; }
        public Targeting.Target FiredFrom { get; private set; }
        public string GunName { get; private set; }

        private BulletData data;
        private bool isActive;
        private float timeAlive;

        /// <inheritdoc/>
        public bool GetIsActive()
        {
            return isActive;
        }

        /// <summary>
        /// Returns the bullet to the pool.
        /// </summary>
        public void SetInactive()
        {
            isActive = false;
            FiredFrom = null;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Starts the bullet at the position with the velocity, credited to the shooter.
        /// </summary>
        public void FireBullet(Targeting.Target firedFrom, string gunName, BulletData bulletData, Vector3 position, Vector3 velocity)
        {
            FiredFrom = firedFrom;
            GunName = gunName;
            data = bulletData;
            Velocity = velocity;
            GetComponent<Rigidbody>().velocity = velocity;
            timeAlive = 0f;
            isActive = true;
            gameObject.SetActive(true);
            transform.SetPositionAndRotation(position, Quaternion.LookRotation(velocity.sqrMagnitude > 0f ? velocity : Vector3.forward));
        }

        /// <summary>
        /// Moves the bullet one step and resolves a hit along the way. The position lives in the
        /// transform, so floating-origin shifts carry the bullet with the world.
        /// </summary>
        public void UpdateBullet(float deltaTime)
        {
            if (!isActive)
                return;

            timeAlive += deltaTime;
            if (timeAlive > data.TimeToLive)
            {
                SetInactive();
                return;
            }

            Vector3 start = transform.position;
            Velocity += Physics.gravity * data.Gravity * deltaTime;
            Vector3 step = Velocity * deltaTime;

            int count = Physics.RaycastNonAlloc(start, step.normalized, hits, step.magnitude, HitMask);
            RaycastHit? nearest = null;
            for (int i = 0; i < count; i++)
            {
                if (FiredFrom != null && hits[i].collider.transform.IsChildOf(FiredFrom.transform.root))
                    continue;
                if (nearest == null || hits[i].distance < nearest.Value.distance)
                    nearest = hits[i];
            }

            if (nearest != null)
            {
                Hit(nearest.Value);
                return;
            }

            transform.position = start + step;
        }

        /// <summary>
        /// Turns the bullet along its flight for its tracer.
        /// </summary>
        public void UpdateTracerPositions()
        {
            if (isActive && Velocity.sqrMagnitude > 0f)
                transform.rotation = Quaternion.LookRotation(Velocity);
        }

        private void Hit(RaycastHit hit)
        {
            transform.position = hit.point;
            Damageable damageable = hit.collider.GetComponentInParent<Damageable>();
            if (damageable != null)
            {
                damageable.ApplyDamageFromImpact(new DamageSource(data.Damage, data.Penetration, 0, 0, FiredFrom,
                    hit.collider, hit.point, true, GunName));
            }

            // Bursting rounds add splash damage around the hit.
            if (data.ExplosionRadius > 0f)
            {
                Explosion.Trigger(new Explosion(hit.point, 0f, data.ExplosionRadius),
                    new DamageSource(data.ExplosionDamage, 0, 0, 0, FiredFrom, null, hit.point, true, GunName));
            }

            SetInactive();
        }

        /// <summary>
        /// The pooled prefab Bullet2Manager copies, kept inactive.
        /// </summary>
        public static Bullet2 BuildPrefab()
        {
            var bulletObject = new GameObject("Bullet");
            bulletObject.SetActive(false);
            Effects.EffectPrefabs.AddBulletFlyby(bulletObject);
            return bulletObject.AddComponent<Bullet2>();
        }
    }
}
