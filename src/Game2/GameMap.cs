/*
 * Builds a playable map in the scene from a MapData and answers airfield lookups on it. Build
 * makes a root object at the origin that carries the GameMap. It then adds a flat ground box, the
 * airfields, the strategic targets and the dogfight spawn point as children, in that order.
 * Airfields come first because each target finds its airfield by object name. Targets are made
 * inactive, linked to each other by name in a second pass once all of them exist, and only then
 * activated.
 */
using System.Collections.Generic;
using Falcon.Buildings;
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Game2.Airfields;
using Falcon.Game2.Arena2;
using Falcon.Game2.InstantAction;
using Falcon.Targeting;
using UnityEngine;

namespace Falcon.Game2
{
    /// <summary>
    /// The loaded map in the scene: the ground, its airfields, strategic targets and dogfight
    /// spawns. Built from a MapData by Build, as the map's scene would hold them.
    /// </summary>
    public class GameMap : MonoBehaviour
    {
        public string MapName = string.Empty;
        public MapData Data;
        public QuickMissionPlaneSpawns DogfightSpawns;
        /// <summary>
        /// Filled by Build in the data's order; GetAirfieldByMapName treats the first entry as the
        /// default airfield.
        /// </summary>
        public List<Airfield2> Airfields = new List<Airfield2>();
        public List<StrategicTarget2> StrategicTargets = new List<StrategicTarget2>();

        /// <summary>
        /// The airfield whose object name is given, or null; an empty name gives the first one.
        /// </summary>
        public Airfield2 GetAirfieldByMapName(string airfieldName)
        {
            // A null name picks the default airfield just as an empty one does, so callers can
            // pass an unset name.
            if (string.IsNullOrEmpty(airfieldName))
                return Airfields.Count > 0 ? Airfields[0] : null;
            // Matches the GameObject name, which BuildAirfield takes from the data's Name rather
            // than its DisplayName; if names repeat, the first match wins.
            return Airfields.Find(x => x.name == airfieldName);
        }

        /// <summary>
        /// Builds the map's objects under a new root: a flat ground collider on the Terrain layer,
        /// the airfields with hard runway surfaces and ramps, the strategic targets with their critical
        /// buildings and links (using targetVisualPrefab for their overlays), and the dogfight
        /// spawns.
        /// </summary>
        public static GameMap Build(MapData data, StrategicTarget2Visual targetVisualPrefab)
        {
            // A new GameObject starts at the origin with no rotation, so world poses given to its
            // children equal their poses relative to the map.
            var root = new GameObject(data.MapName);
            GameMap map = root.AddComponent<GameMap>();
            map.MapName = data.MapName;
            map.Data = data;

            var ground = new GameObject("Ground", typeof(BoxCollider));
            ground.layer = LayerIDs.Terrain.ID;
            ground.transform.SetParent(root.transform, false);
            // The box is centred 50 m down and is 100 m tall, so its top face lies exactly at
            // height zero; its square footprint is GroundSize on each side.
            ground.transform.localPosition = new Vector3(0f, -50f, 0f);
            ground.GetComponent<BoxCollider>().size = new Vector3(data.GroundSize, 100f, data.GroundSize);
            ground.GetComponent<BoxCollider>().sharedMaterial = new PhysicMaterial("Ground");

            // Airfields must exist before targets are built, since BuildTarget resolves a target's
            // airfield from this list.
            foreach (MapAirfieldData airfieldData in data.Airfields)
                map.Airfields.Add(BuildAirfield(airfieldData, root.transform));

            // Targets are configured while inactive, so Awake and OnEnable see their names,
            // buildings and overlay prefab.
            foreach (MapTargetData targetData in data.StrategicTargets)
                map.StrategicTargets.Add(BuildTarget(targetData, map, targetVisualPrefab));
            // This is a second pass because a link may name a target that comes later in the list,
            // so links are resolved only after every target exists.
            foreach (MapTargetData targetData in data.StrategicTargets)
            {
                // Finds the target by its object name, which BuildTarget took from this same data
                // entry.
                StrategicTarget2 target = map.StrategicTargets.Find(x => x.name == targetData.Name);
                foreach (string link in targetData.Links)
                    target.Links.Add(map.StrategicTargets.Find(x => x.name == link));
                // A link that names no known target gives null, and dropping those keeps Links
                // free of nulls.
                target.Links.RemoveAll(x => x == null);
                // Activating last means the target's Awake and OnEnable already see its resolved
                // links.
                target.gameObject.SetActive(true);
            }

            var spawns = new GameObject("DogfightSpawns");
            spawns.transform.SetParent(root.transform, false);
            // The spawn pose is in world space, which matches the map because the root sits at the
            // origin.
            spawns.transform.SetPositionAndRotation(data.DogfightSpawns.Point, data.DogfightSpawns.Rotation);
            map.DogfightSpawns = spawns.AddComponent<QuickMissionPlaneSpawns>();
            return map;
        }

        private static Airfield2 BuildAirfield(MapAirfieldData data, Transform parent)
        {
            var airfieldObject = new GameObject(data.Name);
            airfieldObject.transform.SetParent(parent, false);
            airfieldObject.transform.SetPositionAndRotation(data.Point, data.Rotation);
            Airfield2 airfield = airfieldObject.AddComponent<Airfield2>();
            // An empty DisplayName falls back to the object name used for lookups.
            airfield.DisplayName = data.DisplayName.Length > 0 ? data.DisplayName : data.Name;
            Effects.EffectPrefabs.AddRadarAntenna(airfieldObject.transform);

            foreach (MapRunwayData runwayData in data.Runways)
            {
                var runwayObject = new GameObject(runwayData.Name.Length > 0 ? runwayData.Name : "Runway");
                runwayObject.transform.SetParent(airfieldObject.transform, false);
                runwayObject.transform.localPosition = runwayData.Point;
                runwayObject.transform.localRotation = runwayData.Rotation;
                Runway2 runway = runwayObject.AddComponent<Runway2>();
                runway.Length = runwayData.Length;
                runway.Width = runwayData.Width;
                // A hard surface on the Terrain layer, its top 5 cm above the ground.
                runwayObject.layer = LayerIDs.Terrain.ID;
                var surface = runwayObject.AddComponent<BoxCollider>();
                // A 1 m tall box centred 0.45 m below the runway origin spans from 0.95 m below it
                // to 0.05 m above it; its width lies along local x and its length along local z.
                surface.center = new Vector3(0f, -0.45f, 0f);
                surface.size = new Vector3(runway.Width, 1f, runway.Length);
                surface.sharedMaterial = new PhysicMaterial("Asphalt");
                airfield.Runways.Add(runway);
            }

            if (data.Ramp != null)
            {
                airfield.Ramp = new GameObject("Ramp").transform;
                airfield.Ramp.SetParent(airfieldObject.transform, false);
                airfield.Ramp.localPosition = data.Ramp.Point;
                airfield.Ramp.localRotation = data.Ramp.Rotation;
            }

            return airfield;
        }

        private static StrategicTarget2 BuildTarget(MapTargetData data, GameMap map, StrategicTarget2Visual visualPrefab)
        {
            var targetObject = new GameObject(data.Name);
            // Deactivated before any component is added, so StrategicTarget2 and its building
            // children run neither Awake nor OnEnable until Build activates the target after
            // linking.
            targetObject.SetActive(false);
            targetObject.transform.SetParent(map.transform, false);
            targetObject.transform.SetPositionAndRotation(data.Point, data.Rotation);

            StrategicTarget2 target = targetObject.AddComponent<StrategicTarget2>();
            target.DisplayName = data.DisplayName.Length > 0 ? data.DisplayName : data.Name;
            target.Radius = data.Radius;
            target.DebugFaction = data.Faction;
            target.VisualsPrefab = visualPrefab;
            // This check is needed because an empty name would make GetAirfieldByMapName return
            // the first airfield; an unknown name leaves Airfield null.
            if (data.Airfield.Length > 0)
                target.Airfield = map.GetAirfieldByMapName(data.Airfield);

            foreach (MapBuildingData buildingData in data.CriticalBuildings)
            {
                // An unnamed building is named after its target, e.g. a target named Depot gives
                // Depot Building.
                var buildingObject = new GameObject(buildingData.Name.Length > 0 ? buildingData.Name : data.Name + " Building", typeof(BoxCollider));
                buildingObject.layer = LayerIDs.Building.ID;
                buildingObject.transform.SetParent(targetObject.transform, false);
                buildingObject.transform.localPosition = buildingData.Point;
                buildingObject.transform.localRotation = buildingData.Rotation;

                // Size holds width, height and depth; the box centre is raised by half the height
                // so the box rests on the building's origin instead of being sunk halfway into it.
                Vector3 size = new Vector3(buildingData.Size[0], buildingData.Size[1], buildingData.Size[2]);
                var box = buildingObject.GetComponent<BoxCollider>();
                box.size = size;
                box.center = new Vector3(0f, size.y * 0.5f, 0f);

                Damageable damage = buildingObject.AddComponent<Damageable>();
                damage.MaxHitpoints = buildingData.HP;
                damage.Armor = buildingData.Armor;
                Target buildingTarget = buildingObject.AddComponent<Target>();
                buildingTarget.TargetType = TargetType.Structure;
                buildingTarget.IsStatic = true;
                // The aim point sits at the box's mid-height, e.g. 4 m up for an 8 m tall
                // building.
                buildingTarget.SetTargetCenterPosition(Vector3.up * size.y * 0.5f);
                // Buildings become targetable only when a mission makes them so.
                buildingTarget.enabled = false;
                target.CriticalBuildings.Add(buildingObject.AddComponent<Building>());
            }

            return target;
        }
    }
}
