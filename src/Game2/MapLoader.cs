using System.Collections.Generic;
using System.IO;
using Falcon.Constants;
using Falcon.Factions;
using Newtonsoft.Json;
using UnityEngine;

namespace Falcon.Game2
{
    /// <summary>
    /// Loads the map definitions of MapList.json (a JSON array of MapData) into Maps, keyed by
    /// MapName.
    /// </summary>
    public static class MapLoader
    {
        public static Dictionary<string, MapData> Maps = new Dictionary<string, MapData>();
        public static bool IsDataLoaded { get; private set; }

        /// <summary>
        /// Loads the maps unless they are loaded already.
        /// </summary>
        public static void LoadMapsSafe()
        {
            if (!IsDataLoaded)
                LoadMaps();
        }

        /// <summary>
        /// Reads MapList.json again, replacing every map.
        /// </summary>
        public static void LoadMaps()
        {
            Maps.Clear();
            if (!File.Exists(Directories.MapListPath))
            {
                Debug.LogError("MapLoader: no map list at " + Directories.MapListPath);
                return;
            }

            foreach (MapData map in JsonConvert.DeserializeObject<List<MapData>>(File.ReadAllText(Directories.MapListPath)))
                Maps[map.MapName] = map;
            IsDataLoaded = true;
        }
    }

    /// <summary>
    /// One map: its factions, ground, airfields, strategic targets and dogfight spawns.
    /// Positions are [x, y, z] in metres, headings in degrees clockwise from north (+z).
    /// </summary>
    public class MapData
    {
        public string MapName = string.Empty;
        public string DisplayName = string.Empty;
        public string BlueFaction = "USA";
        public string RedFaction = string.Empty;
        /// <summary>
        /// Side length of the flat square ground, centred on the origin.
        /// </summary>
        public float GroundSize = 200000f;
        public List<MapAirfieldData> Airfields = new List<MapAirfieldData>();
        public List<MapTargetData> StrategicTargets = new List<MapTargetData>();
        public MapPointData DogfightSpawns = new MapPointData();

        /// <summary>
        /// The faction on the blue side of this map.
        /// </summary>
        public JFaction GetBlueFaction()
        {
            FactionLoader.LoadFactionsSafe();
            return FactionLoader.GetFactionByName(BlueFaction);
        }

        /// <summary>
        /// The faction on the red side of this map.
        /// </summary>
        public JFaction GetRedFaction()
        {
            FactionLoader.LoadFactionsSafe();
            return FactionLoader.GetFactionByName(RedFaction);
        }
    }

    /// <summary>
    /// A named position with a heading.
    /// </summary>
    public class MapPointData
    {
        public string Name = string.Empty;
        public float[] Position = new float[3];
        public float Heading;

        [JsonIgnore] public Vector3 Point => new Vector3(Position[0], Position[1], Position[2]);
        [JsonIgnore] public Quaternion Rotation => Quaternion.Euler(0f, Heading, 0f);
    }

    /// <summary>
    /// An airfield; Name is its object name, the key of GameMap.GetAirfieldByMapName.
    /// </summary>
    public class MapAirfieldData : MapPointData
    {
        public string DisplayName = string.Empty;
        public List<MapRunwayData> Runways = new List<MapRunwayData>();
        public MapPointData Ramp;
    }

    /// <summary>
    /// A runway, its centre given in the map's frame.
    /// </summary>
    public class MapRunwayData : MapPointData
    {
        public float Length = 2500f;
        public float Width = 45f;
    }

    /// <summary>
    /// A strategic target; Name is its object name and the key of
    /// StrategicTarget2.AllLoadedTargetsByMapName.
    /// </summary>
    public class MapTargetData : MapPointData
    {
        public string DisplayName = string.Empty;
        public string Faction = "USA";
        public float Radius = 500f;
        /// <summary>
        /// Name of the airfield this target holds, or empty.
        /// </summary>
        public string Airfield = string.Empty;
        public List<string> Links = new List<string>();
        public List<MapBuildingData> CriticalBuildings = new List<MapBuildingData>();
    }

    /// <summary>
    /// A critical building; Position is relative to its target, Size is [width, height, length].
    /// </summary>
    public class MapBuildingData : MapPointData
    {
        public float[] Size = { 20f, 10f, 20f };
        public int HP = 500;
        public int Armor = 0;
    }
}
