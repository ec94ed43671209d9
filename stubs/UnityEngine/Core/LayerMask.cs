// Stand-in for UnityEngine.LayerMask with the project's layer settings (the names in src/Constants/UnityLayer.cs).
namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// The layer names are fixed in this table, while Unity reads them from the project's tag
        /// and layer settings.
        /// </summary>
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Terrain", "Hitbox", "EasyHitbox", "Physics", "Aircraft", "Debris", "Building", "Weapon",
            "Map", "Sensors", "Countermeasure", "", "", "", "", "", "", "", "", "", "", "", "", "",
        };
        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int m) => new LayerMask { mask = m };
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] : "";
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames)
            {
                var i = NameToLayer(n);
                if (i >= 0) m |= 1 << i;
            }
            return m;
        }
    }
}
