using System;
using System.Collections.Generic;
using Falcon.Targeting;

namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// One aircraft type (JSON, one file per aircraft under Data/Aircraft). Masses are in kg,
    /// thrust in kN, fuel burn in kg/s, rates in degrees per second and lengths in metres; vectors
    /// are [x, y, z] in the aircraft's local frame (x right, y up, z forward).
    /// </summary>
    public class UniAircraftData
    {
        public string Name = "";
        public string DisplayName = "";
        public string ModelPath = "";
        public TargetType TargetType = TargetType.Fighter;
        public int HitPoints = 100;
        public int Armor = 0;
        /// <summary>Added to the terrain height on a ground start (negative raises the aircraft).</summary>
        public float SpawnOffset = -1.5f;
        /// <summary>Nose-up pitch in degrees on a ground start.</summary>
        public float SpawnRotation = 0f;
        public float AirStartSpeed = 150f;
        public float[] Size = { 10f, 3f, 15f };
        public float EmptyMass = 8000f;
        public float FuelMass = 3000f;
        public UniEngineData Engine = new UniEngineData();
        public UniAeroData Aero = new UniAeroData();
        public UniControlData Control = new UniControlData();
        /// <summary>Vectored nozzle; null when the aircraft has none.</summary>
        public UniNozzleData Nozzle;
        public List<UniWheelData> Wheels = new List<UniWheelData>();
        public List<UniStationData> Stations = new List<UniStationData>();
        public string Gun = "";
        public float[] GunPosition = { 0f, 0f, 5f };
        public RadarData Radar = new RadarData();
        public int Chaff = 30;
        public int Flares = 30;
        public float[] CockpitPosition = { 0f, 1f, 3f };
        public UniCockpitProperties Cockpit = new UniCockpitProperties();
        public SignatureData Signature = new SignatureData();
    }

    /// <summary>Engine section: military and afterburner thrust, fuel burn and spool time.</summary>
    public class UniEngineData
    {
        public float Thrust = 50f;
        public float AfterburnerThrust = 0f;
        public float FuelBurn = 0.8f;
        public float AfterburnerFuelBurn = 2.5f;
        public float SpoolTime = 4f;
        public float IdleRPM = 60f;
        public string CockpitSound = "event:/Engines/JetCockpit";
        public string ExternalSound = "event:/Engines/JetExternal";
        public string DistantSound = "event:/Engines/JetDistant";
    }

    /// <summary>Aerodynamic section: wing area, lift curve, stall and drag coefficients.</summary>
    public class UniAeroData
    {
        public float WingArea = 25f;
        public float LiftSlope = 4.5f;
        public float MaxLift = 1.4f;
        public float StallAngle = 18f;
        public float ZeroLiftDrag = 0.022f;
        public float InducedDrag = 0.08f;
        public float SideForce = 1f;
        public float FlapsLift = 0.4f;
        public float FlapsDrag = 0.03f;
        public float GearDrag = 0.02f;
        public float AirbrakeDrag = 0.06f;
        /// <summary>Transonic drag rise: WaveDrag x (Mach - CriticalMach)^2 above CriticalMach.</summary>
        public float CriticalMach = 0.8f;
        public float WaveDrag = 9f;
    }

    /// <summary>Control section: full-stick rates at ReferenceSpeed, the G limit and the response.</summary>
    public class UniControlData
    {
        public float PitchRate = 25f;
        public float RollRate = 180f;
        public float YawRate = 10f;
        public float ReferenceSpeed = 120f;
        public float MaxG = 8f;
        public float Responsiveness = 4f;
        public float Stability = 1.5f;
        public float SteeringRate = 30f;
    }

    /// <summary>Vectored nozzle: the largest angle below the thrust line (degrees).</summary>
    public class UniNozzleData
    {
        public float MaxAngle = 98f;
    }

    /// <summary>A wheel: its name, where it touches down when extended, and whether it steers.</summary>
    public class UniWheelData
    {
        public string Name = "Wheel";
        public float[] Position = { 0f, -1.5f, 0f };
        public bool Steering = false;
    }

    /// <summary>A weapon station: its name, position and fire order (unique per aircraft).</summary>
    public class UniStationData
    {
        public string Name = "";
        public float[] Position = { 0f, -1f, 0f };
        public int FireOrder = 1;
    }

    /// <summary>
    /// How the cockpit camera may move in this aircraft, and the cockpit prefab's Resources path.
    /// </summary>
    [Serializable]
    public class UniCockpitProperties
    {
        public string PrefabPath = "";
        public float MaxYaw = 150f;
        public float ShoulderPeek = 0.2f;
        public float MaxPitchUp = 90f;
        public float MaxPitchDown = 40f;
        public float PitchDownOffset = 5f;
    }

    /// <summary>Control surfaces that damage can weaken.</summary>
    public enum UniControlSurface
    {
        None,
        Pitch,
        Roll,
        Yaw
    }

    /// <summary>Wing sections whose area damage can remove.</summary>
    public enum UniWingSection
    {
        None,
        Left,
        Right,
        Tail
    }

    /// <summary>
    /// Flight-model damage that breaking a part does: a control loses ControlDamage (0..1) of its
    /// authority and a wing section loses WingAreaDamage (0..1) of its area.
    /// </summary>
    [Serializable]
    public class UniPhysicsPartDamageProperties
    {
        public UniControlSurface Control;
        public float ControlDamage;
        public UniWingSection Wing;
        public float WingAreaDamage;
    }
}
