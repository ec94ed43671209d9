/*
 * Data sections of a store definition as read from JSON. Field initializers supply the value for
 * any key the JSON omits, and Munition and Store read them to size physics, fuzes, guidance blends
 * and effects.
 */
using Falcon.World;
using Newtonsoft.Json;
using UnityEngine;

namespace Falcon.Stores
{
    [System.Serializable]
    public class StoreProperties
    {
        public StoreType StoreType;
        public string Name = "DEFAULT STORE";
        public string DisplayName = "DEFAULT STORE";
        public string Description = "DEFAULT DESCRIPTION";
        public string ModelPath = "Weapons/Bombs/Mk80Series/Mk82";
        public string AttachName = "Attach";
        public string HardpointAttachName = "AttachHardpoint";
        public string FireSound = "";
        /// <summary>
        /// Red, green and blue channels from 0 to 255; Color reads only the first three entries.
        /// </summary>
        public int[] DotColors = new int[] { 255, 255, 255 };
        /// <summary>
        /// Used as the rigidbody mass on jettison and as the divisor of force in flight.
        /// </summary>
        public float Mass = 227f;
        public float Length = 2.25f;
        public float Diameter = 0.275f;
        /// <summary>
        /// Coefficient in the quadratic drag term, scaled by relative air density.
        /// </summary>
        public float Drag = 0.05f;
        [JsonIgnore]
        public Color Color => new Color(DotColors[0] / 255f, DotColors[1] / 255f, DotColors[2] / 255f, 1f);
    }

    public class MotorStageProperties
    {
        public float Delay = 0f;
        public float Duration = 5f;
        public float Thrust = 50f;
        /// <summary>
        /// Names of model children looked up with GetChildTransform; a stage whose FX parent is
        /// missing gets no motor.
        /// </summary>
        public string FXParent = "";
        public string FXName = "Effects/MissileMotors/Standard";
        public string Discard = "";
        public string LoopSound = "event:/Weapons/MissileLoop";
        public string DiscardSound = "event:/Weapons/MissileStage";
    }

    [System.Serializable]
    public class FuelProperties
    {
        public float FuelWeight = 900f;
    }

    [System.Serializable]
    public class GuidanceProperties
    {
        public GuidanceType GuideType;
        public Navigation Navigation = Navigation.Proportional;
        public float MaxRange = 12000f;
        public float EffectiveRange = 8000f;
        public float MaxG = 10f;
        /// <summary>
        /// Seconds after launch before guidance can engage.
        /// </summary>
        public float SeekerDelay = 0.5f;
        public float SeekerFOV = 90f;
        /// <summary>
        /// Degrees per second, paired with MaxG, whichever allows less turn.
        /// </summary>
        public float MaxTurnRate = 30f;
        public float Responsiveness = 1f;
        /// <summary>
        /// Between SpeedMinimum and SpeedOptimal, flight blends from ballistic to fully guided.
        /// </summary>
        public float SpeedOptimal = 150f;
        public float SpeedMinimum = 75f;
        /// <summary>
        /// Multiplies the pursuit-to-proportional blend; 0 keeps pure pursuit.
        /// </summary>
        public float Prediction = 1f;
        public float CountermeasureResistance = 1f;
        public int Proportionality = 3;
    }

    [System.Serializable]
    public class WarheadProperties
    {
        /// <summary>
        /// Seconds after launch before the airburst and proximity fuzes can fire.
        /// </summary>
        public float ArmTime = 1f;
        public float BlastRadius = 50f;
        public int ImpactDamage = 100;
        public int ImpactPenetration = 0;
        public int SplashDamage = 100;
        public int SplashPenetration = 0;
        public FuzeType Fuze;
        public bool IsClusterMunition = false;
        public float Force = 2500f;
        /// <summary>
        /// Height above terrain at which an airburst fuze detonates.
        /// </summary>
        public float BurstHeight = 900f;
        public float ProximityDistance = 30f;
        /// <summary>
        /// Seconds of flight before a warhead munition self-destructs.
        /// </summary>
        public float SelfDestruct = 30f;
        public int BombletCount = 35;
        /// <summary>
        /// Maximum length of the random velocity added to each bomblet.
        /// </summary>
        public float BombletSpread = 8f;
    }

    [System.Serializable]
    public class WeaponEffectProperties
    {
        public string Air = "Effects/Explosion/ExplosionGroundMedium";
        public string Ground = "Effects/Explosion/ExplosionGroundMedium";
        public string Water = "Effects/Explosion/ExplosionGroundMedium";
        /// <summary>
        /// A crater is spawned only for impacts on the terrain layer.
        /// </summary>
        public CraterSize CraterSize = CraterSize.Large;
    }

    [System.Serializable]
    public class FinDeployProperties
    {
        public bool HasAnimation = false;
        public float Delay = 0.5f;
        public string Deployed = "";
        public string Retracted = "";
    }
}
