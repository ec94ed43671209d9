using System;
using System.Collections.Generic;
using System.IO;
using Falcon.Constants;
using Falcon.UniversalAircraft;
using Falcon.Weapons;
using Falcon.World;
using Newtonsoft.Json;
using UnityEngine;

namespace Falcon.Stores
{
    /// <summary>
    /// One named loadout of an aircraft: which stores go on which stations.
    /// </summary>
    public class LoadoutData
    {
        public string Name = "Clean";
        public List<LoadoutStationData> Stations = new List<LoadoutStationData>();
    }

    /// <summary>
    /// The stores on one station: Count copies of Store, on an optional launcher model.
    /// </summary>
    public class LoadoutStationData
    {
        public string Station = "";
        public string Store = "";
        public int Count = 1;
        public string Launcher = "";
    }

    /// <summary>
    /// Reads Data/Loadouts/&lt;aircraft&gt;.json, each a list of LoadoutData, keyed by aircraft name.
    /// </summary>
    public static class LoadoutLoader
    {
        /// <summary>Loadouts by aircraft name.</summary>
        public static Dictionary<string, List<LoadoutData>> LoadoutsByAircraft = new Dictionary<string, List<LoadoutData>>();

        private static bool isLoaded;

        /// <summary>Reads the loadout files once.</summary>
        public static void LoadAllLoadoutsSafe()
        {
            if (isLoaded)
            {
                return;
            }

            isLoaded = true;
            LoadoutsByAircraft.Clear();
            if (!Directory.Exists(Directories.LoadoutsPath))
            {
                Debug.LogError("LoadoutLoader: Could not find " + Directories.LoadoutsPath);
                return;
            }

            foreach (string file in Directory.GetFiles(Directories.LoadoutsPath, "*.json"))
            {
                LoadoutsByAircraft[Path.GetFileNameWithoutExtension(file)] =
                    JsonConvert.DeserializeObject<List<LoadoutData>>(File.ReadAllText(file));
            }
        }

        /// <summary>The named loadout of an aircraft, or null.</summary>
        public static LoadoutData GetLoadout(string aircraftName, string loadoutName)
        {
            LoadAllLoadoutsSafe();
            if (LoadoutsByAircraft.TryGetValue(aircraftName, out List<LoadoutData> loadouts))
            {
                return loadouts.Find(l => l.Name == loadoutName);
            }

            return null;
        }

        /// <summary>Names of every loadout of an aircraft, in file order.</summary>
        public static List<string> GetLoadoutNames(string aircraftName)
        {
            LoadAllLoadoutsSafe();
            List<string> names = new List<string>();
            if (LoadoutsByAircraft.TryGetValue(aircraftName, out List<LoadoutData> loadouts))
            {
                loadouts.ForEach(l => names.Add(l.Name));
            }

            return names;
        }
    }

    /// <summary>
    /// The aircraft's stations and the launchers and munitions on them. Loading a loadout replaces
    /// every store and raises OnLoadoutLoaded, on which FireControl rebuilds its weapon groups.
    /// </summary>
    public class StoresManagement : MonoBehaviour
    {
        /// <summary>Raised after a loadout has been loaded.</summary>
        public event Action OnLoadoutLoaded;

        /// <summary>Launchers by station name, only for stations the loadout uses.</summary>
        public Dictionary<string, Launcher> StationToLaunchers { get; private set; } = new Dictionary<string, Launcher>();

        /// <summary>Name of the loadout loaded last.</summary>
        public string LastLoadoutName { get; private set; } = "";

        /// <summary>Aircraft data name whose loadouts this uses.</summary>
        public string AircraftName = "";

        /// <summary>Station mount transforms; each one's name is the station name.</summary>
        public List<Transform> Stations = new List<Transform>();

        /// <summary>Fire order of each station, in the order of Stations.</summary>
        public List<int> FireOrders = new List<int>();

        private readonly List<Launcher> spentLaunchers = new List<Launcher>();

        /// <summary>Mass of every store still carried, in kg.</summary>
        public float StoresMass
        {
            get
            {
                float mass = 0f;
                foreach (Launcher launcher in StationToLaunchers.Values)
                {
                    Munition next = launcher.PeekNextWeapon();
                    if (next != null)
                    {
                        mass += next.StoreData.Store.Mass * launcher.LoadedWeaponCount;
                    }
                }

                return mass;
            }
        }

        /// <summary>Names of the loadouts this aircraft can load.</summary>
        public List<string> GetLoadoutNames()
        {
            return LoadoutLoader.GetLoadoutNames(AircraftName);
        }

        /// <summary>
        /// Replaces every store with the named loadout. An unknown name logs an error and leaves the
        /// aircraft clean.
        /// </summary>
        public void LoadLoadout(string loadoutName)
        {
            ClearStores();
            LastLoadoutName = loadoutName;
            LoadoutData loadout = LoadoutLoader.GetLoadout(AircraftName, loadoutName);
            if (loadout == null)
            {
                Debug.LogError($"StoresManagement: {AircraftName} has no loadout \"{loadoutName}\"");
            }
            else
            {
                StoresLoader.LoadAllStoresSafe();
                foreach (LoadoutStationData entry in loadout.Stations)
                {
                    LoadStation(entry);
                }
            }

            OnLoadoutLoaded?.Invoke();
        }

        /// <summary>
        /// Called after a munition left its launcher (null when none did). A launcher left empty
        /// leaves StationToLaunchers; its model stays on the aircraft until the next loadout.
        /// </summary>
        public void RemoveStoreFromStation(Munition munition)
        {
            foreach (KeyValuePair<string, Launcher> pair in new List<KeyValuePair<string, Launcher>>(StationToLaunchers))
            {
                if (pair.Value.LoadedWeaponCount == 0)
                {
                    spentLaunchers.Add(pair.Value);
                    StationToLaunchers.Remove(pair.Key);
                }
            }
        }

        private void LoadStation(LoadoutStationData entry)
        {
            int index = Stations.FindIndex(s => s.name == entry.Station);
            if (index < 0 || !StoresLoader.Stores.ContainsKey(entry.Store) || entry.Count < 1)
            {
                Debug.LogError($"StoresManagement: cannot load {entry.Store} on station \"{entry.Station}\"");
                return;
            }

            Launcher launcher = new Launcher(FireOrders[index]);
            launcher.AttachToParent(Stations[index]);
            launcher.SpawnModel(entry.Launcher);
            for (int i = 0; i < entry.Count; i++)
            {
                Munition munition = CreateMunition(entry.Store, Stations[index]);
                launcher.AttachStore(munition, false);
                launcher.AddWeapon(munition);
            }

            StationToLaunchers[entry.Station] = launcher;
        }

        private void ClearStores()
        {
            spentLaunchers.AddRange(StationToLaunchers.Values);
            foreach (Launcher launcher in spentLaunchers)
            {
                launcher.Clear();
            }

            spentLaunchers.Clear();
            StationToLaunchers.Clear();
        }

        /// <summary>
        /// Builds a munition the way its prefab would be: a Viewable (Munition type, off until
        /// launch), a shadow caster, a visibility dot, then the store data applied.
        /// </summary>
        public static Munition CreateMunition(string storeName, Transform parent)
        {
            GameObject go = new GameObject(storeName);
            go.SetActive(false);
            go.layer = LayerIDs.Weapon.ID;
            go.transform.SetParent(parent, false);

            Viewable viewable = go.AddComponent<Viewable>();
            AircraftPrefabs.SetField(viewable, "viewType", ViewType.Munition);
            viewable.enabled = false;
            ShadowCasterMesh shadow = go.AddComponent<ShadowCasterMesh>();
            shadow.ShadowPrefab = AircraftPrefabs.ShadowPrefab;
            shadow.ShouldStartActive = false;
            GameObject dot = new GameObject("VisibleDot");
            dot.transform.SetParent(go.transform, false);

            Munition munition = go.AddComponent<Munition>();
            AircraftPrefabs.SetField(munition, "viewable", viewable);
            AircraftPrefabs.SetField(munition, "shadow", shadow);
            AircraftPrefabs.SetField(munition, "materialLibrary", Resources.Load<MaterialLibrary>("GameMaterials"));
            AircraftPrefabs.SetField(munition, "VisibleDot", dot.AddComponent<ParticleSystem>());
            go.SetActive(true);
            munition.InitializeStore(storeName);
            return munition;
        }
    }
}
