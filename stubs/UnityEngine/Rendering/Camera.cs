// Stand-in for UnityEngine's Camera: a registry of cameras with real projection maths on Screen.width/height.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();
        float? aspectOverride;

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public bool orthographic;
        public float orthographicSize = 5f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;

        protected internal override void OnComponentCreated() { if (!all.Contains(this)) all.Add(this); }
        protected internal override void OnComponentDestroyed() { all.Remove(this); }

        /// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                var live = all.Where(c => c != null && c.isActiveAndEnabled).ToList();
                // If no camera carries the tag, this falls back to the first enabled camera of any
                // tag. Unity returns null in that case.
                return live.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? live.FirstOrDefault();
            }
        }
        public static Camera current { get; internal set; }
        public static Camera[] allCameras => all.Where(c => c != null && c.isActiveAndEnabled).ToArray();

        public int pixelWidth => targetTexture != null ? targetTexture.width : Math.Max(1, Screen.width);
        public int pixelHeight => targetTexture != null ? targetTexture.height : Math.Max(1, Screen.height);
        public float aspect { get => aspectOverride ?? (float)pixelWidth / pixelHeight; set => aspectOverride = value; }
        public void ResetAspect() => aspectOverride = null;

        public Matrix4x4 worldToCameraMatrix =>
            Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        /// <summary>
        /// This is always a perspective matrix, even when orthographic is set. Unity returns an
        /// orthographic projection built from orthographicSize in that case.
        /// </summary>
        public Matrix4x4 projectionMatrix => Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);

        // Half extents of the view at distance 1 (perspective) or the fixed half size (orthographic).
        Vector2 HalfSize(float z)
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector2(h * aspect, h);
        }

        /// <summary>x, y in 0..1 across the view; z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfSize(local.z);
            return new Vector3(0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfSize(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z);
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.forward : (origin - transform.position).normalized;
            return new Ray(origin, dir);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        /// <summary>True when a sphere lies at least partly inside the view frustum.</summary>
        internal bool Sees(Vector3 center, float radius)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (center - transform.position);
            if (local.z + radius < nearClipPlane || local.z - radius > farClipPlane) return false;
            if (orthographic)
            {
                Vector2 h = HalfSize(1f);
                return Mathf.Abs(local.x) <= h.x + radius && Mathf.Abs(local.y) <= h.y + radius;
            }
            float ty = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), tx = ty * aspect;
            // Distance of the centre outside each side plane, measured along the plane normal.
            return (Mathf.Abs(local.x) - tx * local.z) / Mathf.Sqrt(1f + tx * tx) <= radius
                && (Mathf.Abs(local.y) - ty * local.z) / Mathf.Sqrt(1f + ty * ty) <= radius;
        }

        /// <summary>
        /// Nothing is drawn and targetTexture is never written. Only the begin-camera callback
        /// runs, with current set for its duration. Unity also renders the view and raises the
        /// matching end callback.
        /// </summary>
        public void Render() => RenderOne(this);

        static void RenderOne(Camera cam)
        {
            current = cam;
            try { UnityEngine.Rendering.RenderPipelineManager.RaiseBeginCamera(cam); }
            finally { current = null; }
        }

        /// <summary>Called once a frame by the player loop: render callbacks for each active camera by depth.</summary>
        internal static void RenderAll()
        {
            foreach (var cam in allCameras.OrderBy(c => c.depth).ToArray())
            {
                if (cam != null && cam.isActiveAndEnabled) RenderOne(cam);
            }
        }
    }
}
