using System.Collections.Generic;
using System.IO;
using Falcon.Constants;
using Newtonsoft.Json;
using UnityEngine;

namespace Falcon.Weapons
{
    /// <summary>
    /// Kinds of bullet; each has its own pool in Bullet2Manager.
    /// </summary>
    public enum BulletType
    {
        Machinegun,
        TankShell,
        AntiAir
    }

    /// <summary>
    /// One bullet type (JSON, in arrays under Data/Weapons/Bullets). Gravity multiplies
    /// |Physics.gravity|; damage goes through a DamageSource; a radius above 0 makes the round burst
    /// with splash damage.
    /// </summary>
    public class BulletData
    {
        public string Name = "";
        public BulletType Type;
        public float TimeToLive = 2f;
        public float Gravity = 1f;
        public float Drag = 0f;
        public int Damage = 10;
        public int Penetration = 0;
        public float ExplosionRadius = 0f;
        public int ExplosionDamage = 0;
        public string ImpactEffect = "";
    }

    /// <summary>
    /// One gun (JSON, in arrays under Data/Weapons/Guns), keyed by Name.
    /// </summary>
    public class GunData
    {
        public string Name = "";
        public string DisplayName = "";
        public int AmmoCount = 100;
        public bool UseAmmo = true;
        public string Bullet = "";
        public string MuzzleFlash = "";
        public GunFiringData Gun = new GunFiringData();
        public GunAudioData Audio = new GunAudioData();
        public GunShakeData Shake = new GunShakeData();
    }

    /// <summary>
    /// Firing section of GunData: bursts, rate, spread in degrees (and speed spread in percent) and
    /// muzzle velocity in m/s.
    /// </summary>
    public class GunFiringData
    {
        public int BurstLength = 1;
        public float BurstDelay = 0f;
        public bool UseSequentialFiring = true;
        public float Deviation = 0.5f;
        public float MuzzleVelocity = 1000f;
        public float FireDelay = 0.1f;
        public float FireDelayRandomization = 0f;
    }

    /// <summary>
    /// Audio section of GunData: the FMOD event and whether it loops through a burst.
    /// </summary>
    public class GunAudioData
    {
        public bool IsLoopingAudio = false;
        public string Sound = "";
    }

    /// <summary>
    /// Camera shake section of GunData.
    /// </summary>
    public class GunShakeData
    {
        public float MinRadius = 5f;
        public float MaxRadius = 50f;
        public float Power = 0.1f;
    }

    /// <summary>
    /// Reads every *.json under Data/Weapons/Guns (each an array of GunData) into GunData by Name.
    /// </summary>
    public static class GunLoader
    {
        /// <summary>Guns by Name.</summary>
        public static Dictionary<string, GunData> GunData = new Dictionary<string, GunData>();

        /// <summary>True once the gun files have been read.</summary>
        public static bool IsDataLoaded { get; private set; }

        /// <summary>Loads the guns the first time it is called.</summary>
        public static void LoadAllGunsSafe()
        {
            if (!IsDataLoaded)
            {
                LoadAllGuns();
            }
        }

        /// <summary>Reloads every gun file.</summary>
        public static void LoadAllGuns()
        {
            GunData.Clear();
            if (Directory.Exists(Directories.GunsPath))
            {
                foreach (string file in Directory.GetFiles(Directories.GunsPath, "*.json"))
                {
                    foreach (GunData data in JsonConvert.DeserializeObject<List<GunData>>(File.ReadAllText(file)))
                    {
                        GunData[data.Name] = data;
                    }
                }
            }
            else
            {
                Debug.LogError("GunLoader: Could not find " + Directories.GunsPath);
            }

            IsDataLoaded = true;
        }

        /// <summary>The named gun, or null (logged) when there is none.</summary>
        public static GunData GetGunData(string name)
        {
            LoadAllGunsSafe();
            if (GunData.TryGetValue(name, out GunData data))
            {
                return data;
            }

            Debug.LogError($"GunLoader: Could not find data entry \"{name}\"!");
            return null;
        }
    }
}
