/*
 * Keeps a static table of VehicleData, keyed by Name, parsed from JSON files in the vehicles
 * directory. The static constructor fills it the first time the class is used, and LoadAllVehicles
 * can be called again to rebuild it.
 */
using Falcon.Constants;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace Falcon.Vehicles
{
    public static class VehicleLoader
    {
        public static bool IsDataLoaded { get; private set; } = false;
        public static Dictionary<string, VehicleData> Vehicles = new Dictionary<string, VehicleData>();

        static VehicleLoader()
        {
            LoadAllVehicles();
        }

        public static void LoadAllVehiclesSafe()
        {
            if (!IsDataLoaded)
            {
                LoadAllVehicles();
            }
        }

        public static void LoadAllVehicles()
        {
            // Clearing first makes a reload replace the table instead of adding to it.
            Vehicles.Clear();
            var vehiclePaths = Directory.GetFiles(Directories.VehiclesPath);
            foreach (var file in vehiclePaths)
            {
                if (!File.Exists(file)) continue;
                // Only top-level files are listed, and the extension check is an exact,
                // case-sensitive match, so files ending in ".JSON" are skipped.
                if (Path.GetExtension(file) != ".json") continue;

                var data = JsonConvert.DeserializeObject<VehicleData>(File.ReadAllText(file));
                // Dictionary.Add throws when two files share a Name, which stops the loop before
                // IsDataLoaded is set.
                Vehicles.Add(data.Name, data);
            }
            IsDataLoaded = true;
        }
    }
}
