// Stand-in for Unity's Instantiate: clones a whole hierarchy with its components; serialized fields are copied and
// references to objects inside the cloned hierarchy point at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>(), so.GetType().Assembly == engine);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            var sourceGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var root = CreateObjects(sourceGo, map);
            root.name = sourceGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map, src.GetType().Assembly == engine);
            var t = root.transform;
            var srcT = sourceGo.transform;
            if (position.HasValue)
            {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null)
            {
                t.SetParent(parent, false);
                if (worldSpace) { t.position = srcT.position; t.rotation = srcT.rotation; }
            }
            else { t.position = srcT.position; t.rotation = srcT.rotation; }
            if (root.activeInHierarchy)
                foreach (var b in root.SubtreeBehaviours().ToList()) if (b.gameObject.activeInHierarchy) b.OnBecameActive();
            return original is GameObject ? root : map[original];
        }

        static GameObject CreateObjects(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            go.SetActive(false);
            go.layer = src.layer; go.tag = src.tag; go.hideFlags = src.hideFlags;
            map[src] = go;
            var t = go.transform;
            map[src.transform] = t;
            t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
            if (src.transform is RectTransform rs && t is RectTransform rt)
            {
                rt.anchorMin = rs.anchorMin; rt.anchorMax = rs.anchorMax; rt.pivot = rs.pivot; rt.sizeDelta = rs.sizeDelta;
            }
            foreach (var c in src.components.ToArray())
            {
                if (c is Transform || c.isDestroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                map[c] = copy;
                go.AddCreated(copy, false);
            }
            foreach (Transform child in src.transform.children.ToArray())
                CreateObjects(child.gameObject, map).transform.SetParent(t, false);
            if (src.activeSelf) go.ActivateSilently();
            return go;
        }

        /// <summary>Engine components copy all their state; game scripts copy their serialized fields.</summary>
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, bool all)
        {
            for (var type = src.GetType(); type != null && type != typeof(Component) && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                var isEngineType = type.Assembly == engine;
                foreach (var f in type.GetFields(Fields))
                {
                    if (f.IsInitOnly && !isEngineType) continue;
                    if (!isEngineType && !all && !IsSerialized(f)) continue;
                    if (type == typeof(MonoBehaviour) || (type == typeof(Behaviour) && f.Name != "enabledFlag")) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, isEngineType, 0));
                }
            }
        }

        static bool IsSerialized(FieldInfo f) =>
            !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !typeof(Delegate).IsAssignableFrom(f.FieldType);

        static object CopyValue(object value, Dictionary<Object, Object> map, bool shallow, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Events.UnityEventBase e: return CopyEvent(e, map);
                case string s: return s;
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, shallow, depth + 1), i);
                    return arr;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map, shallow, depth + 1));
                    return newList;
            }
            var type = value.GetType();
            if (shallow || type.IsPrimitive || type.IsEnum || depth > 8 || typeof(Delegate).IsAssignableFrom(type)) return value;
            // Any reference type without [Serializable] is shared with the original, whereas Unity
            // does not serialize such a field, so its clone keeps the value the field gets on
            // construction.
            if (!type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == engine) return value;
            var copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
            if (type.IsValueType) copy = RuntimeBox(value);
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    if (!f.IsInitOnly && IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(value), map, false, depth + 1));
            return copy;
        }

        /// <summary>A serialized UnityEvent: a new event with the listeners, those on objects of the clone re-bound to them.</summary>
        static object CopyEvent(Events.UnityEventBase e, Dictionary<Object, Object> map)
        {
            var copy = Activator.CreateInstance(e.GetType(), true);
            var type = e.GetType();
            while (type.GetField("listeners", Fields) == null) type = type.BaseType;
            var field = type.GetField("listeners", Fields);
            var to = (IList)field.GetValue(copy);
            // Every delegate in the listeners list is carried over, whereas Unity's clone gets
            // only the persistent calls, not listeners added with AddListener.
            foreach (Delegate d in (IList)field.GetValue(e))
                to.Add(d.Target is Object o && map.TryGetValue(o, out var m) ? Delegate.CreateDelegate(d.GetType(), m, d.Method) : d);
            return copy;
        }

        static object RuntimeBox(object value) => typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
    }
}
