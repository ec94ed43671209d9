using System.Collections.Generic;
using Arena.Effects;
using Falcon.Audio;
using Falcon.Damage;
using Falcon.Game2;
using Falcon.UniversalAircraft;
using Falcon.Vehicles;
using Falcon.World;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

namespace Falcon.Effects
{
    /// <summary>
    /// Builds the effect prefabs the code loads by path (explosions with their delayed sound, smoke
    /// and fire, debris and missile trails) and puts the audio and effect components on the objects
    /// the other builders make.
    /// </summary>
    public static class EffectPrefabs
    {
        private static bool isRegistered;

        /// <summary>
        /// Registers the explosions (Air, Ground, Water; Small, Medium), the wreck and damage smoke
        /// and fire (culled beyond 8 km), the debris smoke and fire and the standard missile motor
        /// (with trails). Safe to call more than once.
        /// </summary>
        public static void RegisterPrefabs()
        {
            if (isRegistered)
                return;
            isRegistered = true;
            foreach (string kind in new[] { "Air", "Ground", "Water" })
            {
                PrefabTools.Register("Effects/Explosion/Explosion" + kind + "Small", BuildExplosion(kind + "Small", 0.5f));
                PrefabTools.Register("Effects/Explosion/Explosion" + kind + "Medium", BuildExplosion(kind + "Medium", 1f));
            }

            foreach (string path in new[] { "Effects/Wreck/WreckSmoke", "Effects/Wreck/WreckFire", "Effects/Damage/Smoke", "Effects/Damage/Fire" })
            {
                ParticleSystem particles = Particles(path.Substring(path.LastIndexOf('/') + 1), null);
                CullWithDistance cull = particles.gameObject.AddComponent<CullWithDistance>();
                cull.Threshold = 8000f;
                cull.TargetParticleSystem = particles;
                PrefabTools.Register(path, particles.gameObject);
            }

            foreach (string path in new[] { "Effects/Debris/DebrisSmoke", "Effects/Debris/DebrisFire", "Effects/MissileMotors/Standard" })
                PrefabTools.Register(path, Particles(path.Substring(path.LastIndexOf('/') + 1), null).gameObject).AddComponent<FalconTrail>();
            Resources.Load<GameObject>("Effects/MissileMotors/Standard").AddComponent<MissileMotorFX>();
            PrefabTools.Register("Effects/Shadows/ShadowQuad", Quad("ShadowQuad"));
        }

        /// <summary>
        /// An explosion: its particles, and a "Sound" child that stays where it went off and plays
        /// "event:/Explosions/{name}" when the sound front (686 m/s) reaches the listener, shaking
        /// the cameras nearby.
        /// </summary>
        private static GameObject BuildExplosion(string name, float shake)
        {
            GameObject root = Particles("Explosion" + name, null).gameObject;
            GameObject sound = new GameObject("Sound");
            sound.transform.SetParent(root.transform, false);
            StudioEventEmitter emitter = sound.AddComponent<StudioEventEmitter>();
            emitter.Event = "event:/Explosions/" + name;
            DelayedSoundEventTrigger trigger = sound.AddComponent<DelayedSoundEventTrigger>();
            trigger.ShakeStrength = shake;
            trigger.ShakeMaxRadius = 1000f * shake;
            trigger.OnSoundHeard = new UnityEvent();
            trigger.OnSoundHeard.AddListener(emitter.Play);
            return root;
        }

        /// <summary>
        /// A new particle system object, inactive when it has no parent (a prefab) and not played
        /// on awake under one.
        /// </summary>
        private static ParticleSystem Particles(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.SetActive(parent != null);
            go.transform.SetParent(parent, false);
            ParticleSystem particles = go.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.playOnAwake = parent == null;
            return particles;
        }

        /// <summary>
        /// Smoke at half and fire at a quarter of the hit points, attached to the object and
        /// started where it was hit. The object must be inactive.
        /// </summary>
        public static DamageEffectsByHP AddDamageEffects(GameObject go, Damageable damage)
        {
            RegisterPrefabs();
            DamageEffectsByHP effects = go.AddComponent<DamageEffectsByHP>();
            PrefabTools.SetField(effects, "ownDamage", damage);
            foreach (string effect in new[] { "Smoke", "Fire" })
            {
                effects.Effects.Add(new DamageEffectsByHP.DamageEffect
                {
                    ParticlePrefab = Resources.Load<ParticleSystem>("Effects/Damage/" + effect),
                    AttachToParent = true,
                    TriggerPercent = effect == "Smoke" ? 0.5f : 0.25f
                });
            }

            return effects;
        }

        /// <summary>
        /// An aircraft's damage smoke and fire, scrape sparks, ground shadow (as wide as the span),
        /// fly-by sound and the fire loop that starts when a wing breaks off. The aircraft must be
        /// inactive.
        /// </summary>
        public static GenericLoopingAudio AddAircraftEffects(GameObject aircraft, Damageable damage, float span)
        {
            AddDamageEffects(aircraft, damage);
            CollisionEffects collision = aircraft.AddComponent<CollisionEffects>();
            PrefabTools.SetField(collision, "groundImpactPrefab", Resources.Load<ParticleSystem>("Effects/Collision/CollisionImpactSoft"));
            PrefabTools.SetField(collision, "hardImpactPrefab", Resources.Load<ParticleSystem>("Effects/Collision/CollisionImpactHard"));
            PrefabTools.SetField(collision, "materialLibrary", Resources.Load<MaterialLibrary>("GameMaterials"));
            ShadowCasterMesh shadow = aircraft.AddComponent<ShadowCasterMesh>();
            shadow.ShadowPrefab = AircraftPrefabs.ShadowPrefab;
            shadow.Scale = span;
            AddFlyby(aircraft, "event:/Aircraft/Flyby");

            GenericLoopingAudio fire = aircraft.AddComponent<GenericLoopingAudio>();
            PrefabTools.SetField(fire, "eventName", "event:/Aircraft/WingFire");
            PrefabTools.SetField(fire, "isLoopingParam", "Burning");
            fire.UseRigidbody = true;
            fire.ForceSpatialUpdate = true;
            return fire;
        }

        /// <summary>
        /// The fly-by sound of an object moving with a Rigidbody (its own or a parent's).
        /// </summary>
        public static FlybyAudio AddFlyby(GameObject go, string eventName)
        {
            FlybyAudio flyby = go.AddComponent<FlybyAudio>();
            flyby.FlybyEventName = eventName;
            PrefabTools.SetField(flyby, "emitter", go.AddComponent<StudioEventEmitter>());
            return flyby;
        }

        /// <summary>
        /// A bullet's kinematic Rigidbody (its velocity set when fired) and its fly-by crack.
        /// </summary>
        public static void AddBulletFlyby(GameObject bullet)
        {
            bullet.AddComponent<Rigidbody>().isKinematic = true;
            AddFlyby(bullet, "event:/Weapons/BulletFlyby");
        }

        /// <summary>
        /// Tyre smoke when the wheel touches a hard surface fast without spinning.
        /// </summary>
        public static void AddGearTouchdown(FreeWheel wheel)
        {
            GearTouchdown touchdown = wheel.gameObject.AddComponent<GearTouchdown>();
            PrefabTools.SetField(touchdown, "wheel", wheel);
            PrefabTools.SetField(touchdown, "touchdownFX", Particles("TouchdownSmoke", wheel.transform));
            PrefabTools.SetField(touchdown, "materialLibrary", Resources.Load<MaterialLibrary>("GameMaterials"));
        }

        /// <summary>
        /// A vehicle model's camouflage (on from the start) and its ground shadow quad of the
        /// vehicle's footprint.
        /// </summary>
        public static void AddVehicleModelEffects(GameObject model, float width, float length)
        {
            RegisterPrefabs();
            Camouflage camouflage = model.AddComponent<Camouflage>();
            PrefabTools.SetField(camouflage, "StartsWithCamo", true);
            PrefabTools.SetField(camouflage, "CamoTextures", new Texture[] { new Texture2D(64, 64) { name = "CamoWoodland" } });
            ShadowCasterQuadSimple shadow = model.AddComponent<ShadowCasterQuadSimple>();
            shadow.ShadowPrefab = Resources.Load<GameObject>("Effects/Shadows/ShadowQuad");
            shadow.Size = new Vector2(width, length);
        }

        /// <summary>
        /// The airfield's radar antenna, turning once every five seconds.
        /// </summary>
        public static GenericMover AddRadarAntenna(Transform airfield)
        {
            GameObject antenna = Quad("RadarAntenna");
            antenna.transform.SetParent(airfield, false);
            antenna.transform.localPosition = new Vector3(-150f, 12f, 0f);
            GenericMover mover = antenna.AddComponent<GenericMover>();
            mover.Rotate = new Vector3(0f, 72f, 0f);
            return mover;
        }

        /// <summary>
        /// The cloud field: CloudMeshes with a cloud prefab that turns to face each camera.
        /// FlightGame makes the clouds when a flight starts.
        /// </summary>
        public static CloudMeshes BuildClouds()
        {
            GameObject cloud = new GameObject("Cloud");
            cloud.SetActive(false);
            cloud.AddComponent<Billboard>();
            Quad("Mesh").transform.SetParent(cloud.transform, false);
            PrefabTools.Register("Effects/Clouds/Cloud", cloud);
            CloudMeshes clouds = new GameObject("Clouds").AddComponent<CloudMeshes>();
            PrefabTools.SetField(clouds, "CloudPrefabs", new List<GameObject> { cloud });
            return clouds;
        }

        private static GameObject Quad(string name)
        {
            return new GameObject(name, typeof(MeshRenderer));
        }
    }
}
