/*
 * Deserialized definition of one store. The Store section is required, and each optional section
 * stays null when absent, which the Has properties test.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Falcon.Stores
{
    public class StoreData
    {
        public bool IsWeapon => this.Store.StoreType == StoreType.Munition;
        public bool HasWarhead => Warhead != null;
        public bool HasEffects => Effects != null;
        public bool HasFinDeploy => FinDeploy != null;
        public bool HasFuel => Fuel != null;
        public bool HasGuidance => Guidance != null;

        public GuidanceType GuidanceType
        {
            get
            {
                if (!HasGuidance)
                {
                    return GuidanceType.None;
                }

                return Guidance.GuideType;
            }
        }

        /// <summary>
        /// Required.Always makes deserialization fail when the JSON has no Store section.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public StoreProperties Store = new StoreProperties();

        // weapon stats
        public List<MotorStageProperties> MotorStages = new List<MotorStageProperties>();
        public WarheadProperties Warhead;
        // Stores without an Effects section get the default effects.
        public WeaponEffectProperties Effects = new WeaponEffectProperties();
        public FinDeployProperties FinDeploy;

        // building blocks
        public FuelProperties Fuel;
        public GuidanceProperties Guidance;
    }
}
