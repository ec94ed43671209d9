using System.Collections.Generic;
using Falcon.Controls;
using Falcon.Stores;
using Falcon.Targeting;
using Falcon.Utilities;
using Falcon.Weapons;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// Flies an aircraft that is not the player's: the lead flies its flight's mission and the others
    /// hold an echelon on it; when the radar finds an enemy its rules of engagement allow, the
    /// aircraft pursues it, fires missiles from the launchers and the gun in range, and drops bombs
    /// on ground targets. It pulls up near the ground and answers a missile inside 3 km with a
    /// burst of chaff and flares, one pair per skill level above Rookie.
    /// </summary>
    public class UniAIController : MonoBehaviour
    {
        private const float MinimumHeight = 250f;
        private const float VisualRange = 5000f;
        private const float BulletSpeed = 900f;
        private UniAircraft aircraft;
        private Target target;
        private float decisionCountdown;
        private float launchCooldown;
        private float throttle = 0.8f;
        private float countermeasureTime;
        private float offNoseTime;
        private Munition answeredMissile;

        private void Start()
        {
            aircraft = GetComponent<UniAircraft>();
        }

        private void FixedUpdate()
        {
            if (aircraft == null || aircraft == UniAircraft.Player || aircraft.IsDestroyed || aircraft.Flight == null
                || aircraft.ArePilotsEjected)
            {
                return;
            }

            float dt = Time.fixedDeltaTime;
            decisionCountdown -= dt;
            launchCooldown -= dt;
            if (decisionCountdown <= 0f)
            {
                // Better pilots react faster.
                decisionCountdown = 2f - 0.4f * (int)aircraft.Skill;
                ChooseTarget();
            }

            UniFlight flight = aircraft.Flight;
            UniAircraft lead = flight.Lead;
            WeaponInput weapons = new WeaponInput();
            Vector3 steer;
            float speed = aircraft.Data.Control.ReferenceSpeed * 1.8f;
            if (target != null)
            {
                // Lead pursuit: aim where a bullet would meet the target; full power to close from afar.
                Vector3 toTarget = target.Position - transform.position;
                float distance = toTarget.magnitude;
                bool isAir = Target.IsAirTarget(target.TargetType);
                steer = target.Position + target.Velocity * Mathf.Min(distance / BulletSpeed, 3f);
                // An air fight circling with the target 45° or more off the nose for 20 s breaks
                // off: 10 s straight ahead, then back in.
                offNoseTime = isAir && Vector3.Angle(transform.forward, toTarget) > 45f ? offNoseTime + dt : 0f;
                speed *= distance > 3000f || offNoseTime > 20f ? 2f : 1f;
                if (offNoseTime > 20f)
                {
                    steer = transform.position + transform.forward * 3000f;
                    offNoseTime = offNoseTime > 30f ? 0f : offNoseTime;
                }
                else if (isAir && distance < 400f && Vector3.Dot(target.Velocity - aircraft.Rigidbody.velocity, toTarget) < -150f * distance)
                {
                    // Closing head-on: pass to the right rather than collide.
                    steer += transform.right * 200f;
                }
                else if (!isAir)
                {
                    steer.y = Mathf.Max(steer.y + 1200f, TerrainTools.GetTerrainHeightAtPosition(steer) + 1200f);
                }

                Attack(weapons);
            }
            else if (lead == aircraft || lead == null)
            {
                steer = flight.Mission != null ? flight.Mission.GetSteerPoint(aircraft) : transform.position + transform.forward * 3000f;
                speed = aircraft.Data.Control.ReferenceSpeed * 1.5f;
            }
            else
            {
                int index = flight.GetFormationIndex(aircraft);
                Vector3 slot = lead.transform.TransformPoint(new Vector3(60f * index, 0f, -60f * index));
                steer = slot + lead.Rigidbody.velocity * 2f;
                speed = lead.Rigidbody.velocity.magnitude + Mathf.Clamp(Vector3.Dot(slot - transform.position, lead.transform.forward) * 0.1f, -30f, 30f);
            }

            countermeasureTime -= dt;
            // A new burst at most every three seconds, however many missiles come.
            weapons.IsFlareFiring = weapons.IsChaffFiring = countermeasureTime > 0f || (countermeasureTime < -3f && IsMissileIncoming());
            aircraft.WeaponControls = weapons;
            aircraft.FlightControls = Fly(steer, speed, dt);
        }

        private void ChooseTarget()
        {
            UniFlight flight = aircraft.Flight;
            float range = flight.ROE.EngageRange * (flight.Stance == Stance.Defensive ? 0.4f : 1f);
            target = null;
            float best = range;
            // The radar finds targets ahead; the pilot's eyes find aircraft within 5 km all round.
            List<Target> candidates = new List<Target>(aircraft.Radar.DetectedTargets);
            foreach (UniAircraft other in FindObjectsOfType<UniAircraft>())
            {
                if (other != aircraft && Vector3.Distance(other.transform.position, transform.position) < VisualRange)
                {
                    candidates.Add(other.Target);
                }
            }

            foreach (Target candidate in candidates)
            {
                bool isAir = Target.IsAirTarget(candidate.TargetType);
                bool isAllowed = isAir ? flight.ROE.EngageAircraft : flight.ROE.EngageGround;
                float distance = Vector3.Distance(candidate.Position, transform.position);
                if (isAllowed && candidate.Coalition != aircraft.Target.Coalition && candidate.Coalition != Factions.Coalition.Neutral
                    && !candidate.IsDestroyed && distance < best)
                {
                    best = distance;
                    target = candidate;
                }
            }

            if (target != null)
            {
                aircraft.Radar.LockTarget(target, false);
            }
            else
            {
                aircraft.Radar.UnlockTarget();
            }
        }

        private void Attack(WeaponInput weapons)
        {
            Vector3 toTarget = target.Position - transform.position;
            float distance = toTarget.magnitude;
            // The gun fires when the nose is on the lead point (the gun's aim assist does the rest).
            float angle = Vector3.Angle(transform.forward, toTarget + target.Velocity * (distance / BulletSpeed));
            bool isAir = Target.IsAirTarget(target.TargetType);
            // Better pilots open fire from further out.
            float gunRange = 600f + 200f * (int)aircraft.Skill;
            weapons.IsFiring = angle < 4f && distance < gunRange;

            if (launchCooldown > 0f)
            {
                return;
            }

            foreach (Launcher launcher in aircraft.Stores.StationToLaunchers.Values)
            {
                Munition munition = launcher.PeekNextWeapon();
                if (munition == null)
                {
                    continue;
                }

                bool isMissile = munition.HasSeeker && munition.StoreData.HasGuidance;
                bool isGood = isAir
                    ? isMissile && distance > 800f && distance < munition.StoreData.Guidance.EffectiveRange && munition.Seeker.GetIsTargetVisibleToSeeker(target)
                    : !isMissile && IsBombOnTarget(launcher);
                if (isGood)
                {
                    Release(launcher);
                    return;
                }
            }
        }

        private bool IsBombOnTarget(Launcher launcher)
        {
            (bool hit, RaycastHit impact) = launcher.GetPredictedImpactPoint(aircraft.Rigidbody.velocity, 30f);
            Vector3 miss = impact.point - target.Position;
            miss.y = 0f;
            return hit && miss.magnitude < 60f;
        }

        private void Release(Launcher launcher)
        {
            Munition munition = launcher.ReleaseNextWeapon();
            munition.Ownship = aircraft.Target;
            munition.SetTarget(target);
            munition.Launch(aircraft.Rigidbody.GetPointVelocity(munition.transform.position));
            aircraft.Stores.RemoveStoreFromStation(munition);
            launchCooldown = 4f;
        }

        private bool IsMissileIncoming()
        {
            foreach (Munition missile in Munition.LaunchedMissiles)
            {
                if (missile != null && missile != answeredMissile && missile.Target == aircraft.Target
                    && Vector3.Distance(missile.transform.position, transform.position) < 3000f)
                {
                    answeredMissile = missile;
                    countermeasureTime = Countermeasures.ReleaseInterval * (int)aircraft.Skill;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Bank-and-pull steering toward a point (Unity space) at a speed in m/s, pulling up when low.
        /// </summary>
        private FlightInput Fly(Vector3 point, float speed, float dt)
        {
            FlightInput input = new FlightInput(true);
            float floor = TerrainTools.GetTerrainHeightAtPosition(transform.position) + MinimumHeight;
            point.y = Mathf.Max(point.y, floor);
            Vector3 local = transform.InverseTransformDirection((point - transform.position).normalized);
            // Recover when the ground is closer than six seconds of the current sink rate.
            float sinkRate = Mathf.Max(0f, -aircraft.Rigidbody.velocity.y);
            bool isTooLow = aircraft.FlightStats.AltitudeAGL < MinimumHeight + sinkRate * 6f && sinkRate > 0f;
            if (isTooLow)
            {
                local = transform.InverseTransformDirection(Vector3.up + transform.forward);
            }

            // Positive roll error asks for a roll to the right: wings level when nearly on target,
            // otherwise the target brought into the plane of the lift vector.
            float offAngle = Vector3.Angle(Vector3.forward, local);
            float rollError = offAngle < 10f && !isTooLow
                ? Mathf.Asin(Mathf.Clamp(transform.right.y, -1f, 1f)) * Mathf.Rad2Deg
                : Mathf.Atan2(local.x, local.y) * Mathf.Rad2Deg;
            input.Roll = Mathf.Clamp(rollError / 30f, -1f, 1f);
            float pull = local.z < 0f ? 1f : Mathf.Clamp(local.y * 3f, -0.3f, 1f);
            input.Pitch = -pull * (Mathf.Abs(rollError) < 60f || offAngle < 10f ? 1f : 0.3f);
            input.Yaw = Mathf.Clamp(local.x * 3f, -1f, 1f);

            float speedError = speed - aircraft.FlightStats.Speed;
            throttle = Mathf.Clamp01(throttle + speedError * 0.02f * dt);
            input.Throttle = Mathf.Clamp01(throttle + speedError * 0.02f);
            input.Afterburner = speedError > 60f ? 1f : 0f;
            return input;
        }
    }
}
