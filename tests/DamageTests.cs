/*
 * Exercises damage on small objects built in code: an explosion that scales damage by distance and
 * pushes a rigid body only once frames run, and the split between a death by damage, which raises
 * both the per-object and the static destroyed events, and removal with Object.Destroy, which
 * raises neither. Each test places its targets far from the origin and the other tests, and its
 * finally block destroys them and unsubscribes the static handler, so no state reaches the next
 * test.
 */
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Targeting;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DamageTests
    {
        /// <summary>
        /// Builds the smallest object the damage code acts on: aircraft layer, a 1 m sphere
        /// collider, an optional gravity-free Rigidbody so only the blast can move it, a Target,
        /// and the Damageable that is returned.
        /// </summary>
        private static Damageable MakeTarget(string name, Vector3 position, bool withBody)
        {
            var go = new GameObject(name);
            go.layer = LayerIDs.Aircraft.ID;
            go.transform.position = position;
            go.AddComponent<SphereCollider>().radius = 1f;
            if (withBody)
            {
                go.AddComponent<Rigidbody>().useGravity = false;
            }
            go.AddComponent<Target>();
            return go.AddComponent<Damageable>();
        }

        [Fact]
        public void ExplosionDamagesByDistanceAndPushesABodyAFrameLater()
        {
            var centre = new Vector3(5000f, 500f, 5000f);
            // Near sits 5 m from the centre and far 20 m, so near takes the full 100 and far only
            // a share, leaving it between 1 and 99 hit points.
            Damageable near = MakeTarget("Near", centre + Vector3.left * 5f, false);
            Damageable far = MakeTarget("Far", centre + Vector3.right * 20f, true);
            Rigidbody body = far.GetComponent<Rigidbody>();
            try
            {
                // Radius 30: full damage inside 9.9 m, none at 30 m.
                Explosion.Trigger(new Explosion(centre, 10f, 30f), new DamageSource(100, 0, 0, 0, null, null, centre, false, "Mk-82"));

                Assert.True(near.IsDestroyed);
                Assert.False(far.IsDestroyed);
                Assert.InRange(far.HitPoints, 1, 99);
                // The push is not applied inside Trigger; the velocity stays zero until frames
                // run.
                Assert.Equal(Vector3.zero, body.velocity);

                PlayerLoopHost.RunFrames(3);
                // Far lies on +x of the centre, so a push away from the blast shows as positive x
                // velocity.
                Assert.True(body.velocity.x > 1f, "pushed away from the blast: " + body.velocity);
            }
            finally
            {
                Object.DestroyImmediate(near.gameObject);
                Object.DestroyImmediate(far.gameObject);
            }
        }

        [Fact]
        public void DeathByDamageRaisesDestroyedEventsButObjectDestroyDoesNot()
        {
            Damageable killed = MakeTarget("Killed", new Vector3(-5000f, 500f, 0f), false);
            Damageable removed = MakeTarget("Removed", new Vector3(-5100f, 500f, 0f), false);
            int killedEvents = 0, removedEvents = 0, anyKilled = 0, anyRemoved = 0;
            DamageSource seen = null;
            killed.OnDestroyed.AddListener(() => killedEvents++);
            removed.OnDestroyed.AddListener(() => removedEvents++);
            System.Action<DestroyedEvent> onAny = e =>
            {
                if (e.Destroyed == killed) { anyKilled++; seen = e.DamageSource; }
                if (e.Destroyed == removed) { anyRemoved++; }
            };
            Damageable.OnAnythingDestroyed += onAny;
            try
            {
                // 150 damage with an expected overkill of 50 means the target had 100 hit points
                // before the hit.
                var source = new DamageSource(150, 0, 0, 0, null, null, Vector3.zero, false, "GAU-12");
                killed.ApplyDamageFromImpact(source);
                Assert.Equal(1, killedEvents);
                Assert.Equal(1, anyKilled);
                Assert.Same(source, seen);
                Assert.Equal(50, killed.Overkill);

                // Object.Destroy is deferred to the end of the frame, so a frame must run before
                // Unity's null check sees the object gone.
                Object.Destroy(removed.gameObject);
                PlayerLoopHost.RunFrames(1);
                Assert.True(removed == null);
                Assert.Equal(0, removedEvents);
                Assert.Equal(0, anyRemoved);
            }
            finally
            {
                // The static event outlives the test, so the handler is removed first; removed is
                // already gone, so only killed is destroyed here.
                Damageable.OnAnythingDestroyed -= onAny;
                Object.DestroyImmediate(killed.gameObject);
            }
        }
    }
}
