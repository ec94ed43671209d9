using System.Collections.Generic;
using System.IO;
using Falcon.Constants;
using Falcon.UniversalAircraft;
using Newtonsoft.Json;
using UnityEngine;

namespace Falcon.Stores
{
    /// <summary>
    /// Reads every store file under Data/Stores (one StoreData per file) and keys it by
    /// StoreProperties.Name, the name a store's GameObject takes, so Launcher's lookups by the
    /// loaded weapon's name find it.
    /// </summary>
    public static class StoresLoader
    {
        /// <summary>Stores by StoreProperties.Name.</summary>
        public static Dictionary<string, StoreData> Stores = new Dictionary<string, StoreData>();

        /// <summary>True once the store files have been read.</summary>
        public static bool IsDataLoaded { get; private set; }

        /// <summary>
        /// Loads the stores the first time it is called, and registers the "Stores/_Bomblet" prefab.
        /// </summary>
        public static void LoadAllStoresSafe()
        {
            if (!IsDataLoaded)
            {
                LoadAllStores();
            }
        }

        /// <summary>
        /// Reloads every store file. A file that does not parse is logged and skipped.
        /// </summary>
        public static void LoadAllStores()
        {
            Stores.Clear();
            AircraftPrefabs.RegisterPrefabs();

            if (Directory.Exists(Directories.StoresPath))
            {
                foreach (string file in Directory.GetFiles(Directories.StoresPath, "*.json"))
                {
                    try
                    {
                        StoreData data = JsonConvert.DeserializeObject<StoreData>(File.ReadAllText(file));
                        Stores[data.Store.Name] = data;
                    }
                    catch (JsonException e)
                    {
                        Debug.LogError($"StoresLoader: Could not read {file}: {e.Message}");
                    }
                }
            }
            else
            {
                Debug.LogError("StoresLoader: Could not find " + Directories.StoresPath);
            }

            IsDataLoaded = true;
        }
    }
}
