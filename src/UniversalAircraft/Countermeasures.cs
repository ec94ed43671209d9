using System.Collections.Generic;
using Falcon.Constants;
using Falcon.Controls;
using Falcon.Targeting;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// A chaff cloud or flare in flight: it falls behind the aircraft that dropped it and lives a few
    /// seconds. Seekers in view of it may be decoyed (see Seeker).
    /// </summary>
    public class CountermeasureDecoy : MonoBehaviour
    {
        /// <summary>Kinds of decoy.</summary>
        public enum DecoyType
        {
            Chaff,
            Flare
        }

        /// <summary>Every decoy in flight.</summary>
        public static readonly List<CountermeasureDecoy> Active = new List<CountermeasureDecoy>();

        /// <summary>Chaff or flare.</summary>
        public DecoyType Type;
        /// <summary>Current velocity.</summary>
        public Vector3 Velocity;
        /// <summary>Seconds left to live.</summary>
        public float TimeToLive = 4f;

        private void OnEnable()
        {
            Active.Add(this);
        }

        private void OnDisable()
        {
            Active.Remove(this);
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            // Flares fall under gravity; both slow down quickly in the air.
            Velocity += (Type == DecoyType.Flare ? Physics.gravity : Physics.gravity * 0.1f) * dt;
            Velocity -= Velocity * Mathf.Min(1f, 1.5f * dt);
            transform.position += Velocity * dt;
            TimeToLive -= dt;
            if (TimeToLive <= 0f)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>Drops a decoy of the given type at position with the given velocity.</summary>
        public static CountermeasureDecoy Spawn(DecoyType type, Vector3 position, Vector3 velocity)
        {
            GameObject go = new GameObject(type.ToString());
            go.layer = LayerIDs.Countermeasure.ID;
            go.transform.position = position;
            CountermeasureDecoy decoy = go.AddComponent<CountermeasureDecoy>();
            decoy.Type = type;
            decoy.Velocity = velocity;
            return decoy;
        }
    }

    /// <summary>
    /// The aircraft's chaff and flare dispensers: while the weapon input holds chaff or flare, one
    /// is dropped every ReleaseInterval seconds until empty. Chaff also breaks every enemy radar
    /// lock on the aircraft.
    /// </summary>
    public class Countermeasures
    {
        /// <summary>Seconds between two releases while the button is held.</summary>
        public const float ReleaseInterval = 0.25f;

        private int chaff;
        private int flares;
        private float chaffCooldown;
        private float flareCooldown;

        /// <summary>Creates dispensers with the given loads.</summary>
        public Countermeasures(int chaffCount, int flareCount)
        {
            Reload(chaffCount, flareCount);
        }

        /// <summary>Chaff left.</summary>
        public int GetChaffAmmo()
        {
            return chaff;
        }

        /// <summary>Flares left.</summary>
        public int GetFlareCount()
        {
            return flares;
        }

        /// <summary>Refills the dispensers.</summary>
        public void Reload(int chaffCount, int flareCount)
        {
            chaff = chaffCount;
            flares = flareCount;
        }

        /// <summary>Releases what the input asks for; called every physics step.</summary>
        public void Update(WeaponInput input, Rigidbody body, Target owner, float deltaTime)
        {
            chaffCooldown -= deltaTime;
            flareCooldown -= deltaTime;
            if (input == null)
            {
                return;
            }

            if (input.IsChaffFiring && chaff > 0 && chaffCooldown <= 0f)
            {
                chaff--;
                chaffCooldown = ReleaseInterval;
                Release(CountermeasureDecoy.DecoyType.Chaff, body);
                foreach (Radar radar in Radar.ActiveRadars)
                {
                    if (radar.IsTargetLocked(owner))
                    {
                        radar.UnlockTarget();
                    }
                }
            }

            if (input.IsFlareFiring && flares > 0 && flareCooldown <= 0f)
            {
                flares--;
                flareCooldown = ReleaseInterval;
                Release(CountermeasureDecoy.DecoyType.Flare, body);
            }
        }

        private static void Release(CountermeasureDecoy.DecoyType type, Rigidbody body)
        {
            Transform t = body.transform;
            Vector3 ejection = -t.up * 15f + Random.insideUnitSphere * 5f;
            CountermeasureDecoy.Spawn(type, t.position - t.up * 1.5f - t.forward * 3f, body.velocity * 0.5f + ejection);
        }
    }

    /// <summary>
    /// The radar warning receiver: the enemy radars that currently detect or lock the aircraft.
    /// </summary>
    public class ThreatWarning
    {
        /// <summary>Enemy radars tracking the aircraft, refreshed by Update.</summary>
        public List<Radar> Threats { get; private set; } = new List<Radar>();

        /// <summary>True when any threat has the aircraft locked.</summary>
        public bool IsLocked { get; private set; }

        /// <summary>Refreshes the threats against owner from every active radar.</summary>
        public void Update(Target owner)
        {
            Threats.Clear();
            IsLocked = false;
            foreach (Radar radar in Radar.ActiveRadars)
            {
                Target source = radar.OwnTarget;
                if (source == null || source == owner || source.Coalition == owner.Coalition)
                {
                    continue;
                }

                bool isLocked = radar.IsTargetLocked(owner);
                if (isLocked || radar.IsTargetDetected(owner))
                {
                    Threats.Add(radar);
                    IsLocked |= isLocked;
                }
            }
        }
    }
}
