/*
 * Loads aircraft definitions from JSON files into a name-keyed table once, and assembles complete
 * aircraft GameObjects from them. GetAircraftData triggers the one-time load on first use, so
 * callers need no separate setup call. SpawnAircraft builds each aircraft inactive, adds and wires
 * every component, and activates it. Only then does it set up the gun, gun audio and engine audio.
 * SpawnFormation calls SpawnAircraft once per flight member and adds the results to a UniFlight.
 */
using System.Collections.Generic;
using System.IO;
using Falcon.Audio;
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Effects;
using Falcon.Effects.Visibility;
using Falcon.Factions;
using Falcon.Stores;
using Falcon.Targeting;
using Falcon.Vehicles;
using Falcon.Weapons;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// Reads the aircraft data (Data/Aircraft, one UniAircraftData per file, keyed by Name) and
    /// builds aircraft and formations from it.
    /// </summary>
    public static class UniAircraftLoader
    {
        /// <summary>Aircraft data by Name.</summary>
        public static Dictionary<string, UniAircraftData> Aircraft = new Dictionary<string, UniAircraftData>();

        /// <summary>True once the aircraft files have been read.</summary>
        public static bool IsDataLoaded { get; private set; }

        /// <summary>Reads the aircraft files the first time it is called.</summary>
        public static void LoadAllAircraftSafe()
        {
            if (IsDataLoaded)
            {
                return;
            }

            // The flag is set before reading, so a missing folder or a failed read is never
            // retried by later calls.
            IsDataLoaded = true;
            Aircraft.Clear();
            if (!Directory.Exists(Directories.AircraftPath))
            {
                Debug.LogError("UniAircraftLoader: Could not find " + Directories.AircraftPath);
                return;
            }

            foreach (string file in Directory.GetFiles(Directories.AircraftPath, "*.json"))
            {
                UniAircraftData data = JsonConvert.DeserializeObject<UniAircraftData>(File.ReadAllText(file));
                // Keyed by the Name inside the file, not by the file name; a later file with the
                // same Name replaces an earlier one.
                Aircraft[data.Name] = data;
            }
        }

        /// <summary>The named aircraft's data, or null (logged) when there is none.</summary>
        public static UniAircraftData GetAircraftData(string aircraftName)
        {
            LoadAllAircraftSafe();
            // The null check matters because Dictionary.TryGetValue throws on a null key.
            if (aircraftName != null && Aircraft.TryGetValue(aircraftName, out UniAircraftData data))
            {
                return data;
            }

            Debug.LogError($"UniAircraftLoader: Could not find aircraft \"{aircraftName}\"");
            return null;
        }

        /// <summary>
        /// Spawns a flight of spawn.Count aircraft in echelon right of the lead, loads their
        /// loadout and starts the mission. An unknown aircraft gives an empty flight.
        /// </summary>
        public static UniFlight SpawnFormation(FlightSpawn spawn, JFaction faction)
        {
            UniFlight flight = new UniFlight(spawn.Name, spawn.Stance, spawn.ROE);
            for (int i = 0; i < spawn.Count; i++)
            {
                // Each member sits 60 m to the right of and 60 m behind the previous one, in the
                // lead's frame; for example, member index 2 is at local (120, 0, -120).
                Vector3 position = spawn.Position + spawn.Rotation * new Vector3(60f * i, 0f, -60f * i);
                UniAircraft aircraft = SpawnAircraft($"{spawn.Name} {i + 1}", spawn.Aircraft, faction, spawn.Skill, position, spawn.Rotation, true);
                if (aircraft == null)
                {
                    // An unknown aircraft fails on the first member, so the loop stops and the
                    // flight stays empty, although its mission is still started.
                    break;
                }

                aircraft.Stores.LoadLoadout(spawn.Loadout);
                flight.AddAircraft(aircraft);
            }

            flight.StartNewMission(spawn.Mission);
            return flight;
        }

        /// <summary>
        /// Builds an aircraft named displayName from its data: body and wing colliders, Target,
        /// Damageable, Viewable, stores and fire control, gun, radar, landing gear, pilot, engine
        /// audio and the cockpit camera seat. An air start flies off at the data's AirStartSpeed with
        /// the gear up; a ground start sits on its lowered gear. Returns null for unknown aircraft.
        /// </summary>
        public static UniAircraft SpawnAircraft(string displayName, string aircraftName, JFaction faction, PilotSkill skill,
            Vector3 position, Quaternion rotation, bool isAirStart)
        {
            UniAircraftData data = GetAircraftData(aircraftName);
            if (data == null)
            {
                return null;
            }

            AircraftPrefabs.RegisterPrefabs();
            GameObject go = new GameObject(displayName);
            // The object stays inactive while components are added and wired, so their Awake and
            // OnEnable run only at the later SetActive call, with every reference in place.
            go.SetActive(false);
            go.layer = LayerIDs.Aircraft.ID;
            go.transform.SetPositionAndRotation(position, rotation);
            if (data.ModelPath.Length > 0)
            {
                Object.Instantiate(Resources.Load(data.ModelPath), go.transform, false);
            }

            float span = data.Size[0], height = data.Size[1], length = data.Size[2];
            Rigidbody body = go.AddComponent<Rigidbody>();
            // The aircraft spawns with full fuel: its mass is the empty mass plus the fuel mass.
            body.mass = data.EmptyMass + data.FuelMass;
            body.drag = 0f;
            body.angularDrag = 0f;
            body.maxAngularVelocity = 10f;
            body.centerOfMass = Vector3.zero;
            BoxCollider hull = go.AddComponent<BoxCollider>();
            hull.center = new Vector3(0f, 0.1f, 0f);
            // A narrow fuselage box: 1.6 m wide, half the aircraft's height capped at 1.6 m, and
            // 85% of its length. For example, height 5 and length 15 give a size of (1.6, 1.6,
            // 12.75).
            hull.size = new Vector3(1.6f, Mathf.Min(1.6f, height * 0.5f), length * 0.85f);

            Target target = go.AddComponent<Target>();
            target.TargetType = data.TargetType;
            target.IsImportant = true;
            target.SetFaction(faction);
            target.InitializeSignature(data.Signature);
            Damageable damage = go.AddComponent<Damageable>();
            damage.MaxHitpoints = data.HitPoints;
            damage.Armor = data.Armor;
            EffectPrefabs.AddAircraftEffects(go, damage, span);
            Viewable viewable = go.AddComponent<Viewable>();
            viewable.AutoPopulateStats = true;
            viewable.MinimumDistance = length;

            StoresManagement stores = go.AddComponent<StoresManagement>();
            stores.AircraftName = data.Name;
            foreach (UniStationData station in data.Stations)
            {
                // Stations and FireOrders are added in pairs, so the same index refers to the same
                // station in both lists.
                stores.Stations.Add(AircraftPrefabs.Create(station.Name, go.transform, station.Position).transform);
                stores.FireOrders.Add(station.FireOrder);
            }

            Gun gun = null;
            if (data.Gun.Length > 0)
            {
                gun = AircraftPrefabs.Create("Gun", go.transform, data.GunPosition).AddComponent<Gun>();
                gun.FirePoint = gun.transform;
            }

            FireControl fireControl = go.AddComponent<FireControl>();
            fireControl.Gun = gun;
            AircraftPrefabs.SetField(fireControl, "StoresManagement", stores);

            UniLandingGear gear = go.AddComponent<UniLandingGear>();
            foreach (UniWheelData wheelData in data.Wheels)
            {
                FreeWheel wheel = AircraftPrefabs.Create(wheelData.Name, go.transform, wheelData.Position).AddComponent<FreeWheel>();
                // Each wheel is raised above its data position by its own Travel.
                wheel.transform.localPosition += Vector3.up * wheel.Travel;
                EffectPrefabs.AddGearTouchdown(wheel);
                gear.Wheels.Add(wheel);
            }

            // True lowers the gear for a ground start; an air start spawns with the gear raised.
            gear.SetGearImmediately(!isAirStart);
            // The hull and wing colliders gathered here are the ones the pilot's colliders are set
            // to ignore.
            List<Collider> colliders = new List<Collider> { hull };
            BuildWings(go, damage, span, length, colliders);
            go.AddComponent<WingCollisionHandler>();
            Transform cockpit = AircraftPrefabs.Create("CockpitCamera", go.transform, data.CockpitPosition).transform;
            PilotProxy pilot = BuildPilot(cockpit, colliders);
            JetEngineAudio engineAudio = go.AddComponent<JetEngineAudio>();

            UniAircraft aircraft = go.AddComponent<UniAircraft>();
            aircraft.Initialize(data, skill, cockpit, hull, pilot);
            go.AddComponent<UniAIController>();
            if (isAirStart)
            {
                body.velocity = rotation * Vector3.forward * data.AirStartSpeed;
                // An air start is also given flight input with the throttle at 0.8.
                aircraft.FlightControls = new Controls.FlightInput(true) { Throttle = 0.8f };
            }

            go.SetActive(true);
            // Gun setup waits until the aircraft is active and Initialize has run, and it uses the
            // aircraft's Radar.
            if (gun != null)
            {
                gun.Initialize(data.Gun, aircraft.Radar);
                AddGunLoopAudio(gun);
            }

            engineAudio.IdleRPM = data.Engine.IdleRPM;
            engineAudio.InitializeWithEventName(data.Engine.CockpitSound, data.Engine.ExternalSound, data.Engine.DistantSound);
            aircraft.ApplyGameplaySettings();
            return aircraft;
        }

        private static void BuildWings(GameObject aircraft, Damageable damage, float span, float length, List<Collider> colliders)
        {
            float halfSpan = span * 0.5f;
            foreach (int side in new[] { -1, 1 })
            {
                GameObject wing = AircraftPrefabs.Create(side < 0 ? "LeftWing" : "RightWing", aircraft.transform);
                wing.layer = LayerIDs.Aircraft.ID;
                // Each wing box spans from the hull's edge at 0.8 m (half the hull's 1.6 m width)
                // out to the half-span, centred between the two and set 5% of the length aft. For
                // a span of 10, the half-span is 5, the centre x is ±2.9 and the width is 4.2.
                wing.transform.localPosition = new Vector3(side * (0.8f + halfSpan) * 0.5f, 0f, -length * 0.05f);
                BoxCollider collider = wing.AddComponent<BoxCollider>();
                // The width never drops below 0.5 m, so even a very small span still gets a wing
                // box.
                collider.size = new Vector3(Mathf.Max(0.5f, halfSpan - 0.8f), 0.3f, length * 0.2f);
                colliders.Add(collider);

                WingDamage wingDamage = wing.AddComponent<WingDamage>();
                wingDamage.WingModel = AircraftPrefabs.Create(wing.name + " Model", wing.transform);
                wingDamage.Hitbox = collider;
                wingDamage.PhysicsCollider = collider;
                wingDamage.Mass = 300f;
                wingDamage.OnWingDestroyed = new UnityEvent();
                // The aircraft must already carry a GenericLoopingAudio at this point, since the
                // wing-loss event is bound to its StartSound.
                wingDamage.OnWingDestroyed.AddListener(aircraft.GetComponent<GenericLoopingAudio>().StartSound);
                // Losing this wing is recorded as 0.5 damage to roll control and full area damage
                // (1) on that side's wing section.
                wingDamage.PhysicsDamages.Add(new UniPhysicsPartDamageProperties
                {
                    Control = UniControlSurface.Roll,
                    ControlDamage = 0.5f,
                    Wing = side < 0 ? UniWingSection.Left : UniWingSection.Right,
                    WingAreaDamage = 1f
                });
                AircraftPrefabs.SetField(wingDamage, "damage", damage);
            }
        }

        private static PilotProxy BuildPilot(Transform seat, List<Collider> aircraftColliders)
        {
            GameObject go = AircraftPrefabs.Create("Pilot", seat);
            Rigidbody body = go.AddComponent<Rigidbody>();
            // Kinematic and unaffected by gravity, so the pilot simply follows the seat transform
            // it is parented to.
            body.isKinematic = true;
            body.useGravity = false;
            CapsuleCollider collider = go.AddComponent<CapsuleCollider>();
            // Both the body capsule and the chute sphere (centred 5 m above the pilot with a 3 m
            // radius) start disabled.
            collider.enabled = false;
            SphereCollider chute = go.AddComponent<SphereCollider>();
            chute.center = new Vector3(0f, 5f, 0f);
            chute.radius = 3f;
            chute.enabled = false;
            foreach (Collider other in aircraftColliders)
            {
                // Each pilot collider is set to ignore every hull and wing collider, so neither
                // the pilot nor the chute collides with the pilot's own aircraft.
                Physics.IgnoreCollision(collider, other);
                Physics.IgnoreCollision(chute, other);
            }

            Damageable damage = go.AddComponent<Damageable>();
            damage.MaxHitpoints = 10;
            damage.SuppressGlobalMessages = true;
            SmartScaling scaling = go.AddComponent<SmartScaling>();
            scaling.enabled = false;
            PilotProxy pilot = go.AddComponent<PilotProxy>();
            foreach (string part in new[] { "Parachute", "ParachuteFolded", "Cockpit", "Floating", "Seated", "Strings", "PilotShadowMesh", "ParachuteShadowMesh", "Shadow" })
            {
                // Each listed part becomes an empty child of the same name, assigned to the
                // PilotProxy field with that name.
                AircraftPrefabs.SetField(pilot, part, AircraftPrefabs.Create(part, go.transform));
            }

            AircraftPrefabs.SetField(pilot, "Damage", damage);
            AircraftPrefabs.SetField(pilot, "Collider", collider);
            AircraftPrefabs.SetField(pilot, "ChuteCollider", chute);
            AircraftPrefabs.SetField(pilot, "RocketMotor", AircraftPrefabs.Create("SeatRocket", go.transform).AddComponent<MissileMotorFX>());
            AircraftPrefabs.SetField(pilot, "SmartScaling", scaling);
            pilot.SetState(PilotProxy.SeatedState.Cockpit);
            return pilot;
        }

        private static void AddGunLoopAudio(Gun gun)
        {
            // Only a gun whose data has looping audio gets a GunAudioLooping; other guns get no
            // loop component.
            if (gun.Data == null || !gun.Data.Audio.IsLoopingAudio)
            {
                return;
            }

            // The gun object is switched off and on around adding the component, so its Awake and
            // OnEnable run after gun and gunFireName are set.
            gun.gameObject.SetActive(false);
            GunAudioLooping audio = gun.gameObject.AddComponent<GunAudioLooping>();
            AircraftPrefabs.SetField(audio, "gun", gun);
            AircraftPrefabs.SetField(audio, "gunFireName", gun.Data.Audio.Sound);
            gun.gameObject.SetActive(true);
        }
    }
}
