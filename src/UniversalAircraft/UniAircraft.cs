using System.Collections.Generic;
using Falcon.Audio;
using Falcon.Constants;
using Falcon.Controls;
using Falcon.Damage;
using Falcon.Game2;
using Falcon.Game2.Settings;
using Falcon.Stores;
using Falcon.Targeting;
using Falcon.Vehicles;
using Falcon.World;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// An aircraft built from UniAircraftData. Every physics step it runs a simple flight model:
    /// engine thrust from throttle and afterburner (along the vectored nozzle when there is one),
    /// fuel use, lift and drag from angle of attack, flaps, gear and airbrake, the gear's springs on
    /// the ground, and body rates that follow the stick (a rate command with a G limit and a
    /// weathervane toward the trimmed angle of attack). It also runs its radar, threat warning,
    /// countermeasures and the pilot's G effects.
    /// </summary>
    public class UniAircraft : MonoBehaviour
    {
        /// <summary>The aircraft the player flies, or null.</summary>
        public static UniAircraft Player { get; set; }

        /// <summary>The aircraft's data.</summary>
        public UniAircraftData Data { get; private set; }
        public Rigidbody Rigidbody { get; private set; }
        public Target Target { get; private set; }
        public Damageable Damage { get; private set; }
        public Viewable Viewable { get; private set; }
        public FireControl FireControl { get; private set; }
        public StoresManagement Stores { get; private set; }
        public UniLandingGear LandingGear { get; private set; }
        public Radar Radar { get; private set; }
        public Countermeasures Countermeasures { get; private set; }
        public ThreatWarning ThreatWarning { get; private set; } = new ThreatWarning();
        public UniPilot UniPilot { get; private set; } = new UniPilot();
        public FlightStats FlightStats { get; private set; } = new FlightStats();
        /// <summary>The seat: the cockpit camera sits here.</summary>
        public Transform CockpitCameraLocation { get; private set; }
        /// <summary>The flight this aircraft belongs to.</summary>
        public UniFlight Flight { get; set; }
        /// <summary>Skill of the pilot when the AI flies.</summary>
        public PilotSkill Skill { get; private set; }
        /// <summary>Stick, throttle and switches, copied in by the player's input or the AI.</summary>
        public FlightInput FlightControls { get; set; } = new FlightInput(true);
        /// <summary>Trigger and weapon switches, copied in by the player's input or the AI.</summary>
        public WeaponInput WeaponControls { get; set; } = new WeaponInput();
        /// <summary>True once the pilot has left the aircraft.</summary>
        public bool ArePilotsEjected { get; private set; }
        /// <summary>True once the aircraft has been destroyed by damage.</summary>
        public bool IsDestroyed => Damage == null || Damage.IsDestroyed;
        /// <summary>Fuel on board in kg.</summary>
        public float Fuel { get; private set; }
        /// <summary>Engine speed, 0 (stopped) to 1 (full power).</summary>
        public float EnginePower { get; private set; }
        /// <summary>True while the engine burns fuel.</summary>
        public bool IsEngineRunning { get; private set; }
        /// <summary>Current thrust in newtons.</summary>
        public float Thrust { get; private set; }
        /// <summary>Nozzle angle below the thrust line in degrees (0 without a vectored nozzle).</summary>
        public float NozzleAngle { get; private set; }
        /// <summary>Flaps, 0 up to 1 down.</summary>
        public float FlapsPosition { get; private set; }
        /// <summary>Angle of attack in degrees.</summary>
        public float AngleOfAttack { get; private set; }
        /// <summary>Targets the player can lock now: detected and near the view direction.</summary>
        public List<Target> PlayerSelectableTargets { get; private set; } = new List<Target>();
        /// <summary>The target a lock-front press would lock next.</summary>
        public Target PlayerNextSelectableTarget { get; private set; }

        private const float LockConeAngle = 30f;
        private JetEngineAudio engineAudio;
        private PilotProxy pilot;
        private Collider bodyCollider;
        private Vector3 inertia;
        private Vector3 controlAuthority = Vector3.one;
        private float leftWing = 1f;
        private float rightWing = 1f;
        private float lostMass;
        private float fuelUse = 1f;
        private float storesWeight = 1f;
        private float dynamicPressure;
        private float sideslip;
        private float scanCountdown;
        private float wreckCountdown = -1f;
        private bool hasWreckExploded;

        /// <summary>
        /// Takes the data and the parts the loader built; called once before the aircraft is
        /// activated.
        /// </summary>
        public void Initialize(UniAircraftData data, PilotSkill skill, Transform cockpit, Collider body, PilotProxy pilotProxy)
        {
            Data = data;
            Skill = skill;
            CockpitCameraLocation = cockpit;
            bodyCollider = body;
            pilot = pilotProxy;
            Rigidbody = GetComponent<Rigidbody>();
            Target = GetComponent<Target>();
            Damage = GetComponent<Damageable>();
            Viewable = GetComponent<Viewable>();
            FireControl = GetComponent<FireControl>();
            Stores = GetComponent<StoresManagement>();
            LandingGear = GetComponent<UniLandingGear>();
            engineAudio = GetComponent<JetEngineAudio>();
            Radar = new Radar(Target, transform);
            Radar.Initialize(data.Radar);
            Radar.SetActive(true);
            Countermeasures = new Countermeasures(data.Chaff, data.Flares);
            Fuel = data.FuelMass;
            EnginePower = FlightControls.IsEngineOn ? data.Engine.IdleRPM / 100f : 0f;
            float length = data.Size[2], span = data.Size[0], mass = data.EmptyMass + data.FuelMass;
            inertia = new Vector3(length * length, length * length + span * span, span * span) * (mass / 24f);
            Damage.OnDestroyedAction += OnDestroyedByDamage;
            scanCountdown = Random.Range(0f, 1f);
        }

        /// <summary>
        /// Applies the gameplay settings: the player's aircraft takes damage, fuel use, ammunition,
        /// stores weight and G effects from GameSettings.Gameplay; every other aircraft uses the
        /// full rules.
        /// </summary>
        public void ApplyGameplaySettings()
        {
            bool isPlayer = Player == this;
            GameplaySettings settings = GameSettings.Gameplay;
            PlayerDamage damage = isPlayer ? settings.Damage2 : PlayerDamage.Full;
            Damage.IsInvincible = damage == PlayerDamage.Disabled;
            Damage.DifficultyMultiplier = damage == PlayerDamage.Reduced ? 0.5f : 1f;
            Fuel fuel = isPlayer ? settings.Fuel2 : Game2.Settings.Fuel.Full;
            fuelUse = fuel == Game2.Settings.Fuel.Disabled ? 0f : fuel == Game2.Settings.Fuel.Half ? 0.5f : 1f;
            storesWeight = isPlayer && settings.StoresWeight2 == StoresWeight.Weightless ? 0f : 1f;
            UniPilot.Mode = isPlayer ? settings.GForcesPilot2 : GForcesPilot.Full;
            if (FireControl.HasGun)
            {
                FireControl.Gun.SetUnlimitedAmmo(isPlayer && settings.GunAmmo2 == GunAmmo.Unlimited);
            }

            if (engineAudio != null)
            {
                engineAudio.IsPlayerOwned = isPlayer;
            }
        }

        /// <summary>Locks the detected target nearest the player's view direction (within 30°).</summary>
        public void LockTargetInPlayerCameraDirection()
        {
            Radar.ScanForTargets();
            UpdateSelectableTargets();
            if (PlayerNextSelectableTarget != null)
            {
                Radar.LockTarget(PlayerNextSelectableTarget, true);
                UpdateSelectableTargets();
            }
        }

        /// <summary>Drops the radar lock.</summary>
        public void UnlockTarget()
        {
            Radar.UnlockTarget();
        }

        /// <summary>Loads a loadout and refills fuel, gun ammunition and countermeasures.</summary>
        public void RearmAndRefuel(string loadoutName)
        {
            Stores.LoadLoadout(loadoutName);
            Fuel = Data.FuelMass;
            FireControl.ReloadGun();
            Countermeasures.Reload(Data.Chaff, Data.Flares);
        }

        /// <summary>Removes mass (kg) lost with a broken part.</summary>
        public void ApplyLostMassDamage(float mass)
        {
            lostMass += mass;
        }

        /// <summary>Takes away a share (0..1) of a control's authority.</summary>
        public void ApplyControlDamage(UniControlSurface control, float amount)
        {
            float keep = Mathf.Clamp01(1f - amount);
            switch (control)
            {
                case UniControlSurface.Pitch: controlAuthority.x *= keep; break;
                case UniControlSurface.Yaw: controlAuthority.y *= keep; break;
                case UniControlSurface.Roll: controlAuthority.z *= keep; break;
            }
        }

        /// <summary>Takes away a share (0..1) of a wing section's lifting area.</summary>
        public void ApplyWingDamage(UniWingSection wing, float areaFraction)
        {
            switch (wing)
            {
                case UniWingSection.Left: leftWing = Mathf.Max(0f, leftWing - areaFraction); break;
                case UniWingSection.Right: rightWing = Mathf.Max(0f, rightWing - areaFraction); break;
                case UniWingSection.Tail: controlAuthority.x *= Mathf.Clamp01(1f - areaFraction); break;
            }
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (dt <= 0f)
            {
                return;
            }

            Environment environment = SingletonMonobehaviour<Environment>.Instance;
            FlightStats.UpdateFlightStats(transform, Rigidbody, environment, dt);
            UniPilot.Update(FlightStats.PitchG, dt);
            FlightInput input = IsDestroyed || ArePilotsEjected ? new FlightInput(false) : FlightControls;
            Rigidbody.mass = Mathf.Max(100f, Data.EmptyMass + Fuel + Stores.StoresMass * storesWeight - lostMass);

            Vector3 thrust = UpdateEngine(input, dt);
            Vector3 wind = environment != null ? environment.WindVelocityMS : Vector3.zero;
            Vector3 aero = ComputeAerodynamics(input, Rigidbody.velocity - wind, dt);
            LandingGear.ComputeForces(Rigidbody, input.Brakes, dt, out Vector3 gearForce, out Vector3 gearMoment);
            Rigidbody.AddForce(thrust + aero + gearForce);
            UpdateRotation(input, gearMoment, dt);

            if (!IsDestroyed)
            {
                UpdateSensors(dt);
                Countermeasures.Update(WeaponControls, Rigidbody, Target, dt);
            }
            else if (wreckCountdown >= 0f)
            {
                wreckCountdown -= dt;
                if (wreckCountdown < 0f)
                {
                    Destroy(gameObject);
                }
            }

            UpdateEngineAudio(input);
        }

        private Vector3 UpdateEngine(FlightInput input, float dt)
        {
            UniEngineData engine = Data.Engine;
            float idle = engine.IdleRPM / 100f;
            IsEngineRunning = input.IsEngineOn && Fuel > 0f && !IsDestroyed;
            float target = IsEngineRunning ? Mathf.Lerp(idle, 1f, input.ThrottleSafe) : 0f;
            EnginePower = Mathf.MoveTowards(EnginePower, target, dt / Mathf.Max(0.1f, engine.SpoolTime));
            float power = IsEngineRunning ? 0.05f + 0.95f * Mathf.InverseLerp(idle, 1f, EnginePower) : 0f;
            float afterburner = IsEngineRunning && EnginePower > 0.95f && engine.AfterburnerThrust > engine.Thrust ? input.AfterburnerSafe : 0f;
            float density = Mathf.Pow(Atmosphere.DensityAtAltitudeMetersNormalized(FlightStats.Altitude), 0.7f);
            Thrust = (engine.Thrust * power + (engine.AfterburnerThrust - engine.Thrust) * afterburner) * Units.KiloNewtonsToNewtons * density;
            Fuel = Mathf.Max(0f, Fuel - (engine.FuelBurn * power + engine.AfterburnerFuelBurn * afterburner) * fuelUse * dt);

            if (Data.Nozzle != null)
            {
                NozzleAngle = Mathf.MoveTowards(NozzleAngle, Mathf.Clamp01(input.NozzleAnalog) * Data.Nozzle.MaxAngle, 60f * dt);
            }

            return Quaternion.AngleAxis(-NozzleAngle, transform.right) * transform.forward * Thrust;
        }

        private Vector3 ComputeAerodynamics(FlightInput input, Vector3 air, float dt)
        {
            UniAeroData aero = Data.Aero;
            FlapsPosition = Mathf.MoveTowards(FlapsPosition, input.AreFlapsRequested ? 1f : 0f, 0.5f * dt);
            float speed = air.magnitude;
            if (speed < 1f)
            {
                dynamicPressure = 0f;
                AngleOfAttack = sideslip = 0f;
                return Vector3.zero;
            }

            dynamicPressure = 0.5f * Atmosphere.DensityAtAltitudeMeters(FlightStats.Altitude) * speed * speed;
            Vector3 local = transform.InverseTransformDirection(air);
            float alpha = Mathf.Atan2(-local.y, local.z);
            sideslip = Mathf.Atan2(local.x, local.z);
            AngleOfAttack = alpha * Mathf.Rad2Deg;
            bool isStalled = Mathf.Abs(AngleOfAttack) > aero.StallAngle;

            // Linear lift up to the stall, then flat-plate lift; flaps add lift before the stall.
            float lift = isStalled ? 0.9f * Mathf.Sin(2f * alpha) : Mathf.Clamp(aero.LiftSlope * alpha, -aero.MaxLift, aero.MaxLift) + FlapsPosition * aero.FlapsLift;
            float waveMach = Mathf.Max(0f, speed / Atmosphere.kSpeedOfSound - aero.CriticalMach);
            float drag = aero.ZeroLiftDrag + aero.WaveDrag * waveMach * waveMach + aero.InducedDrag * lift * lift + FlapsPosition * aero.FlapsDrag
                + LandingGear.GearPosition * aero.GearDrag + (LandingGear.IsWeightOnWheels ? 0f : input.Brakes * aero.AirbrakeDrag)
                + (isStalled ? 1.2f * Mathf.Sin(alpha) * Mathf.Sin(alpha) : 0f);
            float wingShare = (leftWing + rightWing) * 0.5f * (IsDestroyed ? 0.2f : 1f);
            float area = dynamicPressure * aero.WingArea;

            Vector3 airDirection = air / speed;
            Vector3 liftDirection = Vector3.Cross(airDirection, transform.right).normalized;
            return liftDirection * (area * lift * wingShare) - airDirection * (area * drag)
                - transform.right * (area * aero.SideForce * 0.2f * Mathf.Sin(sideslip));
        }

        private void UpdateRotation(FlightInput input, Vector3 gearMoment, float dt)
        {
            UniControlData control = Data.Control;
            float speed = FlightStats.Speed;
            float referencePressure = 0.5f * Atmosphere.kAirDensityAtSeaLevel * control.ReferenceSpeed * control.ReferenceSpeed;
            float aeroAuthority = Mathf.Clamp01(dynamicPressure / referencePressure);
            // Reaction controls of a vectored-thrust aircraft work at any speed once the nozzles point down.
            float reactionAuthority = Data.Nozzle != null ? Mathf.Clamp01(NozzleAngle / 60f) * Mathf.Clamp01(Thrust / (Data.Engine.Thrust * Units.KiloNewtonsToNewtons)) : 0f;
            float authority = Mathf.Clamp01(aeroAuthority + reactionAuthority) * UniPilot.Consciousness;

            Vector3 command = Vector3.Scale(new Vector3(input.PitchSafe * control.PitchRate, input.YawSafe * control.YawRate,
                -input.RollSafe * control.RollRate), controlAuthority) * (Mathf.Deg2Rad * authority);
            float gLimitedRate = control.MaxG * Mathf.Abs(Physics.gravity.y) / Mathf.Max(speed, 30f);
            command.x = Mathf.Clamp(command.x, -gLimitedRate, gLimitedRate);

            if (LandingGear.IsWeightOnWheels)
            {
                command.y += input.YawSafe * control.SteeringRate * Mathf.Deg2Rad * Mathf.Clamp01(speed / 5f);
            }
            else if (dynamicPressure > 0f)
            {
                // Weathervane toward the angle of attack that carries the weight in level flight,
                // fading out as the stick moves so that full stick reaches the G limit.
                float trim = Mathf.Clamp(Rigidbody.mass * Mathf.Abs(Physics.gravity.y) * Mathf.Max(0f, transform.up.y)
                    / Mathf.Max(dynamicPressure * Data.Aero.WingArea * Data.Aero.LiftSlope, 1f), 0f, Data.Aero.StallAngle * 0.7f * Mathf.Deg2Rad);
                command.x += control.Stability * (AngleOfAttack * Mathf.Deg2Rad - trim) * aeroAuthority * (1f - Mathf.Abs(input.PitchSafe));
                command.y += control.Stability * sideslip * aeroAuthority * (1f - Mathf.Abs(input.YawSafe));
                command.z += (rightWing - leftWing) * 2f * aeroAuthority;
                // The angle-of-attack limiter stops the pull at the stall and lowers the nose past it.
                command.x = Mathf.Max(command.x, (AngleOfAttack - Data.Aero.StallAngle) * Mathf.Deg2Rad * 3f * aeroAuthority);
            }

            Vector3 omega = transform.InverseTransformDirection(Rigidbody.angularVelocity);
            Vector3 moment = transform.InverseTransformDirection(gearMoment);
            Vector3 angularAcceleration = (command - omega) * control.Responsiveness
                + new Vector3(moment.x / inertia.x, moment.y / inertia.y, moment.z / inertia.z);
            Rigidbody.angularVelocity = transform.TransformDirection(omega + angularAcceleration * dt);
        }

        private void UpdateSensors(float dt)
        {
            scanCountdown -= dt;
            if (scanCountdown <= 0f)
            {
                scanCountdown = Player == this ? 0.5f : 1f;
                Radar.ScanForTargets();
                if (Radar.LockedTarget != null && !Radar.IsTargetDetected(Radar.LockedTarget))
                {
                    Radar.UnlockTarget();
                }

                ThreatWarning.Update(Target);
                if (Player == this)
                {
                    UpdateSelectableTargets();
                }
            }

            // The player's selected infrared missile looks for the locked target, or any enemy in view.
            Munition weapon = Player == this ? FireControl.GetActiveWeapon() : null;
            if (weapon != null && weapon.SeekerSignature == GuidanceType.Infrared && !weapon.IsLaunched)
            {
                Target seen = Radar.LockedTarget;
                if (seen == null || !weapon.Seeker.GetIsTargetVisibleToSeeker(seen))
                {
                    seen = Radar.DetectedTargets.Find(t => t.Coalition != Target.Coalition && Target.IsAirTarget(t.TargetType)
                        && weapon.Seeker.GetIsTargetVisibleToSeeker(t));
                }

                weapon.SetTarget(seen);
            }
        }

        private void UpdateSelectableTargets()
        {
            PlayerSelectableTargets.Clear();
            PlayerNextSelectableTarget = null;
            // The player looks through the active camera when it is on or near the aircraft,
            // otherwise (and any other aircraft) along the nose.
            Camera camera = Player == this && FlightGame.Instance != null && FlightGame.Instance.Cameras != null ? FlightGame.Instance.Cameras.ActiveCamera : null;
            bool isCameraNear = camera != null && Vector3.Distance(camera.transform.position, transform.position) < 500f;
            Vector3 look = isCameraNear ? camera.transform.forward : transform.forward;
            float best = float.MaxValue;
            foreach (Target target in Radar.DetectedTargets)
            {
                float angle = Vector3.Angle(look, target.Position - CockpitCameraLocation.position);
                if (angle > LockConeAngle)
                {
                    continue;
                }

                PlayerSelectableTargets.Add(target);
                if (angle < best && target != Radar.LockedTarget)
                {
                    best = angle;
                    PlayerNextSelectableTarget = target;
                }
            }
        }

        private void UpdateEngineAudio(FlightInput input)
        {
            if (engineAudio == null)
            {
                return;
            }

            engineAudio.IsRunning = IsEngineRunning;
            engineAudio.IsSpooling = !IsEngineRunning && EnginePower > 0f;
            engineAudio.SpoolState = EnginePower;
            engineAudio.Throttle = input.ThrottleSafe;
            engineAudio.Afterburner = IsEngineRunning ? input.AfterburnerSafe : 0f;
        }

        private void OnDestroyedByDamage(DestroyedEvent destroyedEvent)
        {
            Radar.SetActive(false);
            Target.IsDestroyed = true;
            WeaponControls = new WeaponInput();
            Instantiate(Resources.Load("Effects/Explosion/ExplosionAirMedium"), transform.position, Quaternion.identity);
            if (pilot != null && FlightStats.AltitudeAGL > 30f)
            {
                ArePilotsEjected = true;
                pilot.Eject(Rigidbody.velocity + transform.up * 20f).Forget();
            }

            wreckCountdown = 30f;
        }

        private void OnCollisionEnter(Collision collision)
        {
            int layer = collision.collider.gameObject.layer;
            bool isGround = layer == LayerIDs.Terrain.ID || layer == LayerIDs.Building.ID || layer == LayerIDs.Water.ID;
            bool isBodyHit = false;
            foreach (ContactPoint contact in collision.contacts)
            {
                isBodyHit |= contact.thisCollider == bodyCollider;
            }

            float impactSpeed = collision.relativeVelocity.magnitude;
            if (!IsDestroyed && isBodyHit && impactSpeed >= 3f)
            {
                // A crash: above 15 m/s the aircraft is destroyed, slower scrapes only damage it.
                int damage = impactSpeed > 15f ? Damage.MaxHitpoints * 10 : Mathf.CeilToInt(impactSpeed * 2f);
                Vector3 point = collision.contacts.Length > 0 ? collision.contacts[0].point : transform.position;
                Damage.ApplyDamageFromImpact(new DamageSource(damage, int.MaxValue, 0, 0, null, collision.collider, point, false, "World"));
                if (impactSpeed > 15f && isGround)
                {
                    Damage.InstantlyDestroy();
                }
            }

            // A wreck that reaches the ground blows up and is removed a few seconds later.
            if (IsDestroyed && isGround && !hasWreckExploded)
            {
                hasWreckExploded = true;
                Instantiate(Resources.Load("Effects/Explosion/ExplosionGroundMedium"), transform.position, Quaternion.identity);
                wreckCountdown = 5f;
            }
        }

        private void OnDestroy()
        {
            if (Radar != null)
            {
                Radar.SetActive(false);
            }

            if (Damage != null)
            {
                Damage.OnDestroyedAction -= OnDestroyedByDamage;
            }
        }
    }
}
