using System.Collections.Generic;
using UnityEngine;

namespace Falcon.World
{
    /// <summary>
    /// Sorts physic materials into hard (concrete, metal), ground (soil, grass) and water, for
    /// picking impact effects. A material counts when it is in a list or has the same name as one
    /// there. Every query is false for null.
    /// </summary>
    [CreateAssetMenu(fileName = "GameMaterials", menuName = "Falcon/Material Library")]
    public class MaterialLibrary : ScriptableObject
    {
        /// <summary>
        /// Materials of each kind.
        /// </summary>
        public List<PhysicMaterial> HardMaterials = new List<PhysicMaterial>();
        public List<PhysicMaterial> GroundMaterials = new List<PhysicMaterial>();
        public List<PhysicMaterial> WaterMaterials = new List<PhysicMaterial>();

        /// <summary>
        /// True for a hard surface such as a runway.
        /// </summary>
        public bool IsHard(PhysicMaterial material)
        {
            return Contains(HardMaterials, material);
        }

        /// <summary>
        /// True for soft ground.
        /// </summary>
        public bool IsGround(PhysicMaterial material)
        {
            return Contains(GroundMaterials, material);
        }

        /// <summary>
        /// True for water.
        /// </summary>
        public bool IsWater(PhysicMaterial material)
        {
            return Contains(WaterMaterials, material);
        }

        /// <summary>
        /// A library with "Concrete" and "Asphalt" hard, "Ground" and "Grass" ground and "Water"
        /// water, for scenes built in code.
        /// </summary>
        public static MaterialLibrary CreateDefault()
        {
            MaterialLibrary library = CreateInstance<MaterialLibrary>();
            library.name = "GameMaterials";
            library.HardMaterials.Add(new PhysicMaterial("Concrete"));
            library.HardMaterials.Add(new PhysicMaterial("Asphalt"));
            library.GroundMaterials.Add(new PhysicMaterial("Ground"));
            library.GroundMaterials.Add(new PhysicMaterial("Grass"));
            library.WaterMaterials.Add(new PhysicMaterial("Water"));
            return library;
        }

        private static bool Contains(List<PhysicMaterial> list, PhysicMaterial material)
        {
            if (material == null || list == null)
            {
                return false;
            }
            foreach (PhysicMaterial entry in list)
            {
                if (entry != null && (entry == material || entry.name == material.name))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
