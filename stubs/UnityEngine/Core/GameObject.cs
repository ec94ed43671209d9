// Stand-in for UnityEngine.GameObject: components, activation, layer, tag, Find and messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        bool active = true;
        int layerIndex;

        /// <summary>Every game object not yet destroyed.</summary>
        internal static IEnumerable<GameObject> AllObjects => all;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            all.Add(this);
            var t = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            AttachTransform(t);
            foreach (var type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
            }
        }

        void AttachTransform(Transform t)
        {
            t.gameObject = this;
            transformComponent = t;
            components.Insert(0, t);
        }

        public Transform transform => transformComponent;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored, whereas Unity accepts only layers 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer { get => layerIndex; set => layerIndex = value; }
        /// <summary>
        /// Any string is accepted, whereas Unity throws when set to a tag not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public bool isStatic { get; set; }
        /// <summary>
        /// Always the active scene, unlike Unity, which gives the scene this object belongs to.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !isDestroyed && (transformComponent.parent == null || transformComponent.parent.gameObject.activeInHierarchy);

        /// <summary>Sets the flag without messages, for clones that are activated afterwards.</summary>
        internal void ActivateSilently() => active = true;

        public void SetActive(bool value)
        {
            if (active == value) return;
            var before = SubtreeBehaviours().Where(b => b.gameObject.activeInHierarchy).ToList();
            active = value;
            if (value)
            {
                foreach (var b in SubtreeBehaviours()) if (b.gameObject.activeInHierarchy && !before.Contains(b)) b.OnBecameActive();
            }
            else
            {
                foreach (var b in before) if (!b.gameObject.activeInHierarchy) b.OnBecameInactive();
            }
        }

        internal IEnumerable<Behaviour> SubtreeBehaviours()
        {
            foreach (var c in components.ToArray()) if (c is Behaviour b && !b.isDestroyed) yield return b;
            foreach (Transform child in transformComponent.children.ToArray())
                foreach (var b in child.gameObject.SubtreeBehaviours()) yield return b;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null) AddComponent(t);
                }
            }
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(transformComponent is RectTransform)) ReplaceTransform(new RectTransform());
                return transformComponent;
            }
            // DisallowMultipleComponent is not checked, so a duplicate is always added, whereas
            // Unity refuses it.
            var c = (Component)Activator.CreateInstance(type, true);
            AddCreated(c);
            return c;
        }

        /// <summary>Attaches a component made outside (by AddComponent or a clone) and runs its first messages.</summary>
        internal void AddCreated(Component c, bool runMessages = true)
        {
            c.gameObject = this;
            components.Add(c);
            c.OnComponentCreated();
            if (runMessages && c is Behaviour b && activeInHierarchy) b.OnBecameActive();
        }

        void ReplaceTransform(Transform t)
        {
            var old = transformComponent;
            components.Remove(old);
            t.CopyFrom(old);
            AttachTransform(t);
            old.isDestroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.isDestroyed && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.isDestroyed && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && o == null); }
        public T[] GetComponents<T>() => components.Where(c => !c.isDestroyed).OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transformComponent; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transformComponent.children.ToArray())
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var path = name.TrimStart('/');
                return all.FirstOrDefault(g => g.activeInHierarchy && (g.transform.GetPath() == path || (!name.StartsWith("/") && g.transform.GetPath().EndsWith("/" + path))));
            }
            return all.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// Any string is accepted and a tag no object has gives null, unlike Unity, which throws
        /// for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => all.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => all.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // With no factory set, the primitive has only its Transform, whereas Unity always
            // gives it a mesh filter, renderer and collider.
            PrimitiveFactory?.Invoke(go, type);
            return go;
        }
        /// <summary>Set by the physics and rendering stand-ins to add a primitive's collider and renderer.</summary>
        internal static Action<GameObject, PrimitiveType> PrimitiveFactory;

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!PlayerLoopHost.SendToBehaviours(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored, so a missing receiver logs nothing, unlike Unity
            // with RequireReceiver.
            foreach (var g in SelfAndDescendants(false).ToArray()) PlayerLoopHost.SendToBehaviours(g, methodName, value);
        }

        internal override void DestroyNow()
        {
            if (isDestroyed) return;
            foreach (Transform child in transformComponent.children.ToArray()) child.gameObject.DestroyNow();
            var wasActive = activeInHierarchy;
            foreach (var c in components.ToArray().Reverse())
            {
                if (c is Behaviour b && wasActive && b.enabled && b.awoken) b.CallDisable();
            }
            foreach (var c in components.ToArray().Reverse()) c.DestroyComponent(false);
            transformComponent.SetParent(null);
            base.DestroyNow();
            all.Remove(this);
        }

        internal void RemoveComponent(Component c) => components.Remove(c);
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get => go; internal set => go = value; }
        public Transform transform => go?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;

        /// <summary>Hook for stand-in registries: the component was added to an object or cloned.</summary>
        protected internal virtual void OnComponentCreated() { }
        /// <summary>Hook for stand-in registries: the component was destroyed.</summary>
        protected internal virtual void OnComponentDestroyed() { }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public void GetComponentsInChildren<T>(List<T> results) => go.GetComponentsInChildren(false, results);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.BroadcastMessage(methodName, value, options);

        internal override void DestroyNow()
        {
            if (isDestroyed) return;
            if (this is Transform) { go.DestroyNow(); return; }
            if (this is Behaviour b && b.enabled && go.activeInHierarchy && b.awoken) b.CallDisable();
            DestroyComponent(true);
        }

        internal void DestroyComponent(bool remove)
        {
            if (isDestroyed) return;
            if (this is MonoBehaviour mb && mb.awoken) mb.Call("OnDestroy");
            OnComponentDestroyed();
            isDestroyed = true;
            if (remove) go.RemoveComponent(this);
        }
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;
        internal bool awoken;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (go == null || isDestroyed || !go.activeInHierarchy) return;
                if (value) { if (!awoken) OnBecameActive(); else CallEnable(); }
                else if (awoken) CallDisable();
            }
        }
        public bool isActiveAndEnabled => enabledFlag && !isDestroyed && go != null && go.activeInHierarchy;

        internal void OnBecameActive()
        {
            if (!awoken) { awoken = true; Call("Awake"); }
            if (enabledFlag && !isDestroyed && go.activeInHierarchy) CallEnable();
        }
        internal void OnBecameInactive() { if (enabledFlag && awoken) CallDisable(); if (this is MonoBehaviour mb) mb.StopAllCoroutines(); }
        internal virtual void CallEnable() { Call("OnEnable"); if (this is MonoBehaviour mb) PlayerLoopHost.Register(mb); }
        internal virtual void CallDisable() => Call("OnDisable");
        internal object Call(string message) => PlayerLoopHost.Invoke(this, message, null);
    }
}
