/*
 * Describes a vehicle type as a tree of plain data classes: VehicleData holds identity, health and
 * sensing values and owns nested objects for size, movement, scaling, effects, wreck behaviour,
 * sensors, spinners and turrets, and each turret owns its own model, motion, targeting, firing,
 * launcher, error and recoil settings. Every nested object, list and string field starts non-null,
 * so an instance made by the parameterless constructor is complete before any values are applied.
 * VehicleLoader fills these classes from JSON, whose keys map onto these field names. Only three
 * members compute anything: the largest size dimension, a spin vector and a weighted random wreck
 * effect.
 */
using Falcon.Targeting;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.Vehicles
{
    /// <summary>
    /// Keys absent from a vehicle's JSON leave these initial values in place, since Newtonsoft only
    /// assigns the members it finds in the text.
    /// </summary>
    public class VehicleData
    {
        /// <summary>
        /// Name becomes the dictionary key in VehicleLoader, so each loaded file needs a distinct
        /// Name.
        /// </summary>
        public string Name = "!!!!!";
        
        public string ModelPath = "";
        public string VisualSubmesh = "";

        public int Armor = 0;
        public int HP = 100;
        
        public float ViewRadius = 8;
        public float CaptureStrength = 0;

        public bool IsImportant = false;
        public bool IsStatic = false;

        public TargetType TargetType = TargetType.Armor;

        public SignatureData Signature = new SignatureData();

        public string EngineSound = "event:/Vehicles/TankEngine";

        public VehicleSizeData Size = new VehicleSizeData();
        public VehicleMovementData Movement = new VehicleMovementData();
        public VehicleScalingData Scaling = new VehicleScalingData();
        public VehicleEffectData Effects = new VehicleEffectData();
        public VehicleWreckData Wreck = new VehicleWreckData();
        public List<RadarData> Sensors = new List<RadarData>();
        public List<VehicleSpinnerData> Spinners = new List<VehicleSpinnerData>();
        public List<VehicleTurretData> Turrets = new List<VehicleTurretData>();
    }
    public class VehicleSizeData
    {
        public float Height = 3;
        public float Width = 4;
        public float Length = 7.5f;

        /// <summary>
        /// Returns the largest of the three dimensions; with the defaults 3, 4 and 7.5 that is 7.5.
        /// </summary>
        public float GetMax()
        {
            return Mathf.Max(Height, Width, Length);
        }
    }
    public class VehicleSpinnerData
    {
        public string PartName = "";
        /// <summary>
        /// Speed needs at least three entries, read as the X, Y and Z components by
        /// SpinSpeedVector; a shorter array from JSON makes that property throw.
        /// </summary>
        public float[] Speed = new float[3];
        /// <summary>
        /// Builds a new Vector3 on every read, so changes to Speed show up immediately.
        /// </summary>
        public Vector3 SpinSpeedVector => new Vector3(Speed[0], Speed[1], Speed[2]);
    }
    public class VehicleEffectData
    {
        public string Disabled = "Effects/Explosion/ExplosionGroundMedium";
        public string Critical = "Effects/Wreck/WreckFire";
        public string Destroyed = "Effects/Explosion/ExplosionGroundMedium";
        public string Trail = "";

        public float TrailOffset = 3;

        /// <summary>
        /// Each Has flag is true when its path is non-empty, so an empty string in JSON turns that
        /// effect off; Trail starts empty, and Disabled has no flag.
        /// </summary>
        public bool HasTrail => Trail.Length > 0;
        public bool HasDestroyEffect => Destroyed.Length > 0;
        public bool HasCriticalEffect => Critical.Length > 0;
    }
    public class VehicleWreckData
    {
        public float TimeToLive = 600;
        public float CraterSize = 10;
        public List<WreckEffectChance> Effects = new List<WreckEffectChance>();

        /// <summary>
        /// Picks one entry with probability proportional to its Chance and returns its FX path: it
        /// sums all chances, rolls an integer below that total, then walks the list subtracting
        /// each Chance until the roll falls inside an entry.
        /// </summary>
        public string ChooseRandomEffect()
        {
            int totalChance = 0;
            foreach (var entry in Effects)
            {
                totalChance += entry.Chance;
            }
            // The integer Range excludes its upper bound, so roll stays below totalChance.
            int roll = UnityEngine.Random.Range(0, totalChance);

            WreckEffectChance effect = null;
            // Example: chances 50, 30 and 20 give a total of 100; a roll of 65 is not below 50,
            // drops to 15, and 15 < 30 selects the second entry. An entry with Chance 0 is never
            // picked.
            foreach (var entry in Effects)
            {
                if (roll < entry.Chance)
                {
                    effect = entry;
                    break;
                }
                roll -= entry.Chance;
            }
            return effect.FX;
        }
    }
    public class WreckEffectChance
    {
        /// <summary>
        /// A new entry uses the smoke effect with weight 50 until JSON overrides these values.
        /// </summary>
        public string FX = "Effects/Wreck/WreckSmoke";
        public int Chance = 50;
    }
    public class VehicleMovementData
    {
        public float MaxSpeed = 15;
        public float Acceleration = 0.5f;
        public float TurnRate = 30;
    }
    public class VehicleScalingData
    {
        public bool Enabled = true;
        public float Power = 1;
        public float Offset = 0;
    }
    public class VehicleTurretData
    {
        /// <summary>
        /// Type has no initializer, so an omitted value leaves the enum's zero value.
        /// </summary>
        public VehicleTurretType Type;

        public string Weapon = "";
        public string Munition = "";

        public VehicleTurretModelData Model = new VehicleTurretModelData();
        public VehicleTurretMotionData Motion = new VehicleTurretMotionData();
        public VehicleTurretTargetingData Targeting = new VehicleTurretTargetingData();
        public VehicleTurretFiringData Firing = new VehicleTurretFiringData();

        public VehicleTurretLauncherData Launcher = new VehicleTurretLauncherData();
        public VehicleErrorData Error = new VehicleErrorData();
        public VehicleTurretRecoilData Recoil = new VehicleTurretRecoilData();
    }
    public class VehicleTurretModelData
    {
        public string TurretParent = "";
        public string TurretAzimuth = "";
        public string TurretElevation = "";
        /// <summary>
        /// Each barrel entry names two model parts, Barrel and FirePoint, both empty by default.
        /// </summary>
        public List<VehicleTurretBarrelModelData> Barrels = new List<VehicleTurretBarrelModelData>();
    }
    public class VehicleTurretBarrelModelData
    {
        public string Barrel = "";
        public string FirePoint = "";
    }
    public class VehicleTurretMotionData
    {
        public float ElevationSpeed = 30;
        public float Elevation = 30;
        public float Depression = 5;
        public float TraverseSpeed = 30;

        public bool IsTraverseLimited = false;
        public float LeftLimit = 120;
        public float RightLimit = 120;
    }
    public class VehicleTurretTargetingData
    {
        public TargetType PriorityType = TargetType.Armor;

        public bool SelfTargeting = false;
        public bool CanTargetVehicles = true;
        public bool CanTargetAircraft = false;
        public bool CanTargetShips = false;
        public bool CanTargetStructures = false;
        
        public string UsesSensor = "";

        public float ResponseTime = 1;
        public float PassiveResponseTime = 3;
        public float MaxRange = 2000;
    }
    public class VehicleTurretFiringData
    {
        public bool IsBurstFiring = false;
        public float AimTimeMin = 1.0f;
        public float AimTimeMax = 3.0f;
        public int BurstLength = 5;
        public float BurstDelay = 2;
    }
    public class VehicleErrorData
    {
        public float Leading = 100;
        public float MinError = 15;
        public float MaxError = 200;
        public float OffsetSpeed = 2;
        public float EffectiveRange = 300;
    }
    public class VehicleTurretRecoilData
    {
        public float Force = 0;
        public bool HasRecoil = true;
        public float Distance = 0.25f;
        public float Recovery = 1;
    }
    public class VehicleTurretLauncherData
    {
        public float LaunchSpeed = 0;
        public bool VerticalLaunch = false;
        public bool HideMunition = false;
        public float FireDelay = 1;
        public float ReloadTime = 30;
        public int ReloadCount = -1;
    }
}
