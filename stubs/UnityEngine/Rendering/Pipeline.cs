// Stand-in for UnityEngine.Rendering (render pipeline callbacks, volumes) and UnityEngine.Rendering.Universal (post effects as value holders).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }

    public struct ScriptableRenderContext
    {
        /// <summary>
        /// Does nothing here, whereas in Unity it executes the scheduled render commands.
        /// </summary>
        public void Submit() { }
    }

    /// <summary>Camera callbacks, raised by the player loop once a frame for each active enabled camera (by depth).</summary>
    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;
        /// <summary>Number of camera renders so far (all frames).</summary>
        public static int CameraRenderCount { get; private set; }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => PlayerLoopHost.AfterLateUpdate += Camera.RenderAll;

        /// <summary>
        /// Begin and end are raised back to back with nothing drawn between them, where Unity
        /// renders the camera between the two events.
        /// </summary>
        internal static void RaiseBeginCamera(Camera cam)
        {
            CameraRenderCount++;
            Raise(beginCameraRendering, cam);
            Raise(endCameraRendering, cam);
        }

        // Each handler runs on its own, so one throwing does not stop the others (Unity logs and goes on).
        static void Raise(Action<ScriptableRenderContext, Camera> handlers, Camera cam)
        {
            if (handlers == null) return;
            foreach (Action<ScriptableRenderContext, Camera> h in handlers.GetInvocationList())
            {
                try { h(default, cam); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState;
        internal abstract void CopyFrom(VolumeParameter other);
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;
        public VolumeParameter() { }
        protected VolumeParameter(T value, bool overrideState) { m_Value = value; this.overrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        public void Override(T x) { overrideState = true; value = x; }
        internal override void CopyFrom(VolumeParameter other) { var p = (VolumeParameter<T>)other; m_Value = p.m_Value; overrideState = p.overrideState; }
        public static implicit operator T(VolumeParameter<T> prop) => prop.m_Value;
        public override string ToString() => $"{value} ({overrideState})";
    }

    public class BoolParameter : VolumeParameter<bool> { public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { } }
    public class FloatParameter : VolumeParameter<float> { public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { } }
    public class Vector2Parameter : VolumeParameter<Vector2> { public Vector2Parameter(Vector2 value, bool overrideState = false) : base(value, overrideState) { } }
    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
        /// <summary>
        /// The hdr, showAlpha and showEyeDropper flags are ignored here; in Unity they only steer
        /// the editor's colour field.
        /// </summary>
        public ColorParameter(Color value, bool hdr, bool showAlpha, bool showEyeDropper, bool overrideState = false) : base(value, overrideState) { }
    }
    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }
    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
        public string displayName => GetType().Name;
        internal IEnumerable<FieldInfo> ParameterFields =>
            GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => typeof(VolumeParameter).IsAssignableFrom(f.FieldType));
        public IEnumerable<VolumeParameter> parameters => ParameterFields.Select(f => (VolumeParameter)f.GetValue(this));
        public void SetAllOverridesTo(bool state) { foreach (var p in parameters) p.overrideState = state; }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        public T Add<T>(bool overrides = false) where T : VolumeComponent => (T)Add(typeof(T), overrides);
        public VolumeComponent Add(Type type, bool overrides = false)
        {
            if (Has(type)) throw new InvalidOperationException("Component already exists in the volume");
            var c = (VolumeComponent)CreateInstance(type);
            c.SetAllOverridesTo(overrides);
            components.Add(c);
            return c;
        }
        public void Remove<T>() where T : VolumeComponent => components.RemoveAll(c => c is T);
        public bool Has<T>() where T : VolumeComponent => Has(typeof(T));
        public bool Has(Type type) => components.Any(c => c.GetType() == type);
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = (T)components.FirstOrDefault(c => c.GetType() == typeof(T));
            return component != null;
        }
        internal VolumeProfile Copy()
        {
            var copy = CreateInstance<VolumeProfile>();
            copy.name = name;
            foreach (var c in components)
            {
                var n = copy.Add(c.GetType());
                n.active = c.active;
                foreach (var f in c.ParameterFields) ((VolumeParameter)f.GetValue(n)).CopyFrom((VolumeParameter)f.GetValue(c));
            }
            return copy;
        }
    }

    /// <summary>A post-processing volume; profile is this volume's own copy of sharedProfile, made on first use.</summary>
    public class Volume : MonoBehaviour
    {
        VolumeProfile own;
        public bool isGlobal = true;
        public float priority;
        public float weight = 1f;
        public float blendDistance;
        public VolumeProfile sharedProfile;

        public VolumeProfile profile
        {
            get
            {
                if (own == null) own = sharedProfile != null ? sharedProfile.Copy() : CreateInstance();
                return own;
            }
            set => own = value;
        }
        static VolumeProfile CreateInstance() => ScriptableObject.CreateInstance<VolumeProfile>();
        public bool HasInstantiatedProfile() => own != null;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum RenderPassEvent
    {
        BeforeRendering = 0, BeforeRenderingShadows = 50, AfterRenderingShadows = 100, BeforeRenderingPrePasses = 150,
        AfterRenderingPrePasses = 200, BeforeRenderingOpaques = 250, AfterRenderingOpaques = 300, BeforeRenderingSkybox = 350,
        AfterRenderingSkybox = 400, BeforeRenderingTransparents = 450, AfterRenderingTransparents = 500,
        BeforeRenderingPostProcessing = 550, AfterRenderingPostProcessing = 600, AfterRendering = 1000,
    }

    public class Vignette : VolumeComponent
    {
        public ColorParameter color = new ColorParameter(Color.black, false, false, true);
        public Vector2Parameter center = new Vector2Parameter(new Vector2(0.5f, 0.5f));
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f, 0.01f, 1f);
        public BoolParameter rounded = new BoolParameter(false);
    }

    public class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ColorParameter colorFilter = new ColorParameter(Color.white, true, false, true);
        public ClampedFloatParameter hueShift = new ClampedFloatParameter(0f, -180f, 180f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }
}
