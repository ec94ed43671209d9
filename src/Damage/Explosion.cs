/*
 * Applies an explosion's damage and push to the scene in two passes. Trigger first raises
 * OnExplosion, then overlaps a sphere on the aircraft, hitbox and building layers. A collider
 * without a rigidbody is damaged on its own through its parent Damageable, while colliders sharing
 * a rigidbody are grouped so that at most MaxHitsPerRigidbody of the nearest ones take damage.
 * After one frame it overlaps again on all layers and pushes each rigidbody it finds once,
 * tracking them in the shared hitRigidbodies list. Damage is scaled by each collider's
 * closest-point distance through Maths.Remap and then rounded up.
 */
using Cysharp.Threading.Tasks;
using Falcon.Constants;
using Falcon.DataDriven;
using Falcon.Targeting;
using Falcon.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Damage
{
    public struct Explosion
    {
        public Vector3 Position;

        /// <summary>
        /// Multiplied by 1000 before it is passed to AddExplosionForce.
        /// </summary>
        public float Force;

        /// <summary>
        /// The radius of both overlap spheres; the force falloff radius is twice this value.
        /// </summary>
        public float Radius;

        private const int MaxHitsPerRigidbody = 2;
        /// <summary>
        /// The fraction of Radius passed as the near end of the damage falloff band; with a Radius
        /// of 30 the band runs from 9.9 to 30.
        /// </summary>
        private const float DamageMinRadius = 0.33f;

        public static event Action<ExplosionEventParams> OnExplosion;

        public Explosion(Vector3 position, float force, float radius)
        {
            Position = position;
            Force = force;
            Radius = radius;
        }

        /// <summary>
        /// Because the method is async void, the caller gets control back at the frame delay with
        /// the event and all damage already applied; the force pass runs a frame later, and the
        /// caller cannot catch its exceptions.
        /// </summary>
        public static async void Trigger(Explosion explosion, DamageSource damageSource)
        {
            OnExplosion?.Invoke(new ExplosionEventParams(explosion, damageSource));
            int mask = LayerIDs.Aircraft.Mask | LayerIDs.Hitbox.Mask | LayerIDs.Building.Mask;
            Collider[] hits = Physics.OverlapSphere(explosion.Position, explosion.Radius, mask);

            Dictionary<Rigidbody, RigidbodyHit> hitsByRigidbody = new Dictionary<Rigidbody, RigidbodyHit>();
            for (int i = 0; i < hits.Length; ++i)
            {
                if (hits[i].attachedRigidbody == null)
                {
                    Damageable damage = hits[i].GetComponentInParent<Damageable>();
                    bool targetIsStructure = damage != null && damage.TargetType == TargetType.Structure;
                    if (damage != null)
                    {
                        // Structures use the nearest point on the collider's bounding box, while
                        // other targets use the nearest point on the collider itself.
                        Vector3 closestPosition = targetIsStructure ? hits[i].ClosestPointOnBounds(explosion.Position) : hits[i].ClosestPoint(explosion.Position);
                        float distance = Vector3.Distance(closestPosition, explosion.Position);
                        float scaledDamage = Maths.Remap(explosion.Radius * DamageMinRadius, explosion.Radius, damageSource.Damage, 0.0f, distance);

                        var source = new DamageSource(damageSource)
                        {
                            HitCollider = hits[i],
                            HitPosition = closestPosition,
                            Damage = Mathf.CeilToInt(scaledDamage)
                        };

                        damage.ApplyDamageFromExplosion(source);
                    }
                    // A collider without a rigidbody never reaches the grouping below, whether or
                    // not it was damaged.
                    continue;
                }

                if (hitsByRigidbody.ContainsKey(hits[i].attachedRigidbody) == false)
                {
                    var rigidbodyHit = new RigidbodyHit(hits[i].attachedRigidbody);
                    hitsByRigidbody.Add(rigidbodyHit.Rigidbody, rigidbodyHit);
                }
                hitsByRigidbody[hits[i].attachedRigidbody].AddColliderHit(hits[i], explosion.Position);
            }

            foreach (var (_, hit) in hitsByRigidbody)
            {
                // When a rigidbody has only one damageable collider the cap is 1, so the break
                // never fires and the loop simply ends.
                int collidersToTakeDamageFrom = Mathf.Min(MaxHitsPerRigidbody, hit.DamageablesByDistance.Count);
                int counter = 0;
                // SortedList enumerates its keys in ascending order, so the nearest colliders take
                // damage first.
                foreach (var (_, closeHit) in hit.DamageablesByDistance)
                {
                    if (counter == collidersToTakeDamageFrom)
                    {
                        break;
                    }
                    float scaledDamage = Maths.Remap(explosion.Radius * DamageMinRadius, explosion.Radius, damageSource.Damage, 0.0f, closeHit.DistanceToExplosion);
                    var source = new DamageSource(damageSource)
                    {
                        HitCollider = closeHit.Collider,
                        HitPosition = closeHit.ClosestPoint,
                        Damage = Mathf.CeilToInt(scaledDamage)
                    };
                    closeHit.Damage.ApplyDamageFromExplosion(source);
                    counter++;
                }
            }

            //Apply Explosive Force
            await UniTask.DelayFrame(1, PlayerLoopTiming.Update);
            // The list is static and shared by every call, so it is emptied before use; it makes
            // sure each rigidbody gets the force once rather than once per collider.
            hitRigidbodies.Clear();
            // This overlap has no layer mask, so any rigidbody in range is pushed, including ones
            // on layers the damage pass skipped.
            Collider[] colliders = Physics.OverlapSphere(explosion.Position, explosion.Radius);
            for (int i = 0; i < colliders.Length; ++i)
            {
                if (colliders[i].attachedRigidbody == null)
                {
                    continue;
                }
                Rigidbody currentRb = colliders[i].attachedRigidbody;
                if (hitRigidbodies.Contains(currentRb))
                {
                    continue;
                }
                currentRb.AddExplosionForce(explosion.Force * 1000f, explosion.Position, explosion.Radius * 2f);
                hitRigidbodies.Add(currentRb);
            }
        }


        private static List<Rigidbody> hitRigidbodies = new List<Rigidbody>();
        private class RigidbodyHit
        {
            public Rigidbody Rigidbody;
            public SortedList<float, ExplosionHit> HitsByDistance;
            public SortedList<float, ExplosionHit> DamageablesByDistance;

            /// <summary>
            /// Copies the list references, so the copy and the source share the same sorted lists.
            /// </summary>
            public RigidbodyHit(RigidbodyHit hit)
            {
                Rigidbody = hit.Rigidbody;
                HitsByDistance = hit.HitsByDistance;
                DamageablesByDistance = hit.DamageablesByDistance;
            }

            public RigidbodyHit(Rigidbody rigidbody)
            {
                Rigidbody = rigidbody;
                HitsByDistance = new SortedList<float, ExplosionHit>();
                DamageablesByDistance = new SortedList<float, ExplosionHit>();
            }

            public void AddColliderHit(Collider collider, Vector3 explosionPosition)
            {
                Vector3 closestPoint = collider.ClosestPoint(explosionPosition);
                ExplosionHit hit = new ExplosionHit()
                {
                    Damage = collider.GetComponentInParent<Damageable>(),
                    Collider = collider,
                    OwnedRigidbody = collider.attachedRigidbody,
                    ClosestPoint = closestPoint,
                    DistanceToExplosion = Vector3.Distance(closestPoint, explosionPosition)
                };

                // Distance is the SortedList key and a duplicate key throws, so a second
                // damageable collider at exactly the same distance is dropped; colliders without a
                // Damageable are never stored.
                if (hit.Damage != null && HitsByDistance.ContainsKey(hit.DistanceToExplosion) == false)
                {
                    HitsByDistance.Add(hit.DistanceToExplosion, hit);
                    DamageablesByDistance.Add(hit.DistanceToExplosion, hit);
                }
            }
        }

        private class ExplosionHit
        {
            public Damageable Damage;
            public Collider Collider;
            public Rigidbody OwnedRigidbody;
            public float DistanceToExplosion;
            public Vector3 ClosestPoint;
            public bool CanBeDamaged => Damage != null;
        }
    }
}
