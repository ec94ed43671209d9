using System.IO;
using Falcon.Constants;
using Falcon.Damage;
using Falcon.Effects.Visibility;
using Falcon.Game2;
using Falcon.Targeting;
using FMODUnity;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.AI;

namespace Falcon.Vehicles
{
    /// <summary>
    /// Builds the prefabs that vehicles load from Resources, as the game's assets held them: the
    /// vehicle shell "Vehicles/_Vehicle2", the group icons and a model for every vehicle data.
    /// </summary>
    public static class VehiclePrefabs
    {
        /// <summary>
        /// Registers the vehicle shell, both group icons and the model of each loaded vehicle.
        /// </summary>
        public static void RegisterPrefabs()
        {
            PrefabTools.Register("Vehicles/_Vehicle2", BuildVehicle());
            PrefabTools.Register("GroupIcons/GroupIconBlue", BuildGroupIcon("GroupIconBlue"));
            PrefabTools.Register("GroupIcons/GroupIconRed", BuildGroupIcon("GroupIconRed"));

            VehicleLoader.LoadAllVehiclesSafe();
            foreach (VehicleData data in VehicleLoader.Vehicles.Values)
            {
                if (data.ModelPath.Length > 0)
                    PrefabTools.Register(data.ModelPath, BuildModel(data));
            }
        }

        /// <summary>
        /// The vehicle shell: JVehicle2 with its damage, target, view point, hitbox on the Hitbox
        /// layer, distance scaling, engine sound, navigation agent and crater prefab.
        /// </summary>
        public static GameObject BuildVehicle()
        {
            var root = new GameObject("_Vehicle2");
            root.SetActive(false);
            root.layer = LayerIDs.Hitbox.ID;

            var viewTarget = new GameObject("ViewTarget").transform;
            viewTarget.SetParent(root.transform, false);
            Viewable viewable = root.AddComponent<Viewable>();
            PrefabTools.SetField(viewable, "viewType", ViewType.Vehicle);
            PrefabTools.SetField(viewable, "viewTarget", viewTarget);

            var crater = new GameObject("Crater");
            PrefabTools.Register("Vehicles/_Crater", crater);

            JVehicle2 vehicle = root.AddComponent<JVehicle2>();
            vehicle.Damage = root.AddComponent<Damageable>();
            Effects.EffectPrefabs.AddDamageEffects(root, vehicle.Damage);
            vehicle.Target = root.AddComponent<Target>();
            vehicle.Viewable = viewable;
            vehicle.HitBox = root.AddComponent<BoxCollider>();
            vehicle.Scaling = root.AddComponent<SmartScaling>();
            vehicle.EngineSoundEmitter = root.AddComponent<StudioEventEmitter>();
            vehicle.NavMeshAgent = root.AddComponent<NavMeshAgent>();
            PrefabTools.SetField(vehicle, "CraterPrefab", crater);
            return root;
        }

        /// <summary>
        /// A group icon: name and status texts and the icon parts VehicleGroupVisual switches.
        /// </summary>
        public static GameObject BuildGroupIcon(string name)
        {
            var root = new GameObject(name);
            root.SetActive(false);
            VehicleGroupVisual visual = root.AddComponent<VehicleGroupVisual>();
            PrefabTools.SetField(visual, "IconText", AddText(root.transform, "IconText"));
            PrefabTools.SetField(visual, "StatusText", AddText(root.transform, "StatusText"));
            foreach (string icon in new[] { "ArmorIcon", "InfantryIcon", "AirDefenseIcon", "MissileIcon", "GunIcon", "CombinedIcon" })
            {
                var iconObject = new GameObject(icon);
                iconObject.transform.SetParent(root.transform, false);
                iconObject.AddComponent<Disc>();
                PrefabTools.SetField(visual, icon, iconObject);
            }

            return root;
        }

        /// <summary>
        /// A model with a part for every name the vehicle data looks up: turret parent, azimuth
        /// and elevation rotators, barrels with fire points, sensor mounts, spinners and the
        /// visual submesh. The hull carries a MeshRenderer.
        /// </summary>
        public static GameObject BuildModel(VehicleData data)
        {
            var model = new GameObject(Path.GetFileName(data.ModelPath));
            model.SetActive(false);
            Part(model.transform, model.transform, "Hull").gameObject.AddComponent<MeshRenderer>();
            Effects.EffectPrefabs.AddVehicleModelEffects(model, data.Size.Width, data.Size.Length);

            foreach (VehicleTurretData turret in data.Turrets)
            {
                Transform parent = Part(model.transform, model.transform, turret.Model.TurretParent);
                parent.localPosition = Vector3.up * data.Size.Height * 0.8f;
                Transform azimuth = Part(model.transform, parent, turret.Model.TurretAzimuth);
                Transform elevation = Part(model.transform, azimuth, turret.Model.TurretElevation);
                foreach (VehicleTurretBarrelModelData barrel in turret.Model.Barrels)
                {
                    Transform barrelPart = Part(model.transform, elevation, barrel.Barrel);
                    Transform firePoint = Part(model.transform, barrelPart, barrel.FirePoint);
                    firePoint.localPosition = Vector3.forward * data.Size.Length * 0.5f;
                }
            }

            foreach (RadarData sensor in data.Sensors)
                Part(model.transform, model.transform, sensor.MountPoint).localPosition = Vector3.up * data.Size.Height;
            foreach (VehicleSpinnerData spinner in data.Spinners)
                Part(model.transform, model.transform, spinner.PartName);
            Part(model.transform, model.transform, data.VisualSubmesh);
            return model;
        }

        /// <summary>
        /// The model's part of that name, made under the parent when missing; the model itself
        /// for an empty name.
        /// </summary>
        private static Transform Part(Transform model, Transform parent, string name)
        {
            if (name.Length == 0)
                return model;
            foreach (Transform part in model.GetComponentsInChildren<Transform>(true))
            {
                if (part.name == name)
                    return part;
            }

            var partObject = new GameObject(name);
            partObject.transform.SetParent(parent, false);
            return partObject.transform;
        }

        private static TextMeshPro AddText(Transform parent, string name)
        {
            var textObject = new GameObject(name);
            textObject.transform.SetParent(parent, false);
            return textObject.AddComponent<TextMeshPro>();
        }
    }
}
