using System.Collections.Generic;
using System.Reflection;
using Falcon.Cockpits;
using Falcon.Stores;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// Builds in code the prefabs the aircraft and stores code loads or instantiates, since the
    /// engine's prefab assets are not here. Prefabs live under an inactive holder, so they never
    /// run, while their clones come out active.
    /// </summary>
    public static class AircraftPrefabs
    {
        private static Transform holder;
        private static Shadow shadowPrefab;
        private static bool isRegistered;

        /// <summary>The inactive parent of every prefab built here.</summary>
        public static Transform Holder
        {
            get
            {
                if (holder == null)
                {
                    GameObject go = new GameObject("Aircraft Prefabs");
                    go.SetActive(false);
                    Object.DontDestroyOnLoad(go);
                    holder = go.transform;
                }

                return holder;
            }
        }

        /// <summary>The shadow blob cast by stores.</summary>
        public static Shadow ShadowPrefab
        {
            get
            {
                if (shadowPrefab == null)
                {
                    shadowPrefab = Create("Shadow", Holder).AddComponent<Shadow>();
                }

                return shadowPrefab;
            }
        }

        /// <summary>
        /// Registers in Resources the "Stores/_Bomblet" prefab and a cockpit prefab at every
        /// aircraft's Cockpit.PrefabPath. Safe to call more than once.
        /// </summary>
        public static void RegisterPrefabs()
        {
            if (isRegistered)
            {
                return;
            }

            isRegistered = true;
            Bomblet.RegisterPrefab();
            UniAircraftLoader.LoadAllAircraftSafe();
            foreach (UniAircraftData data in UniAircraftLoader.Aircraft.Values)
            {
                if (data.Cockpit.PrefabPath.Length > 0)
                {
                    Resources.Register(data.Cockpit.PrefabPath, BuildCockpit(data.Name + " Cockpit"));
                }
            }
        }

        /// <summary>A cockpit prefab: a Cockpit with a Displays child.</summary>
        public static GameObject BuildCockpit(string name)
        {
            GameObject go = Create(name, Holder);
            Cockpit cockpit = go.AddComponent<Cockpit>();
            cockpit.Displays = Create("Displays", go.transform);
            return go;
        }

        /// <summary>A new child object at a local position given as [x, y, z].</summary>
        public static GameObject Create(string name, Transform parent, float[] localPosition = null)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            if (localPosition != null)
            {
                go.transform.localPosition = ToVector(localPosition);
            }

            return go;
        }

        /// <summary>[x, y, z] as a Vector3.</summary>
        public static Vector3 ToVector(float[] values)
        {
            return new Vector3(values[0], values[1], values[2]);
        }

        /// <summary>
        /// Sets a field that the inspector would set, private ones included, looking through the
        /// object's base types.
        /// </summary>
        public static void SetField(object target, string fieldName, object value)
        {
            for (System.Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }

            throw new System.MissingFieldException(target.GetType().Name, fieldName);
        }
    }
}
