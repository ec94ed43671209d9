// Stand-in for UnityEngine's Renderer, MeshRenderer, MeshFilter and Mesh: value holders; visibility from the cameras' frustums.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        int instancedFor; // instance id of the renderer that owns the copies (a clone gets its own)
        MaterialPropertyBlock block;
        bool instanced { get => instancedFor == GetInstanceID(); set => instancedFor = value ? GetInstanceID() : 0; }

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; else shared = (Material[])shared.Clone(); shared[0] = value; instanced = false; }
        }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = (Material[])value.Clone(); instanced = false; } }

        /// <summary>This renderer's own copies of its materials, made on first use (an empty default when it has none).</summary>
        public Material material
        {
            get { Instance(); return shared[0]; }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { Instance(); return (Material[])shared.Clone(); }
            set => sharedMaterials = value;
        }
        void Instance()
        {
            if (shared.Length == 0) shared = new Material[1];
            if (instanced) return;
            shared = shared.Select(m => m != null ? new Material(m) { name = m.name + " (Instance)" } : new Material((Shader)null) { name = "Default-Material (Instance)" }).ToArray();
            instanced = true;
        }

        public bool HasPropertyBlock() => block != null && !block.isEmpty;
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = properties == null ? null : new MaterialPropertyBlock { values = new Dictionary<int, object>(properties.values) };
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.values = block == null ? new Dictionary<int, object>() : new Dictionary<int, object>(block.values);
        }

        public virtual Bounds localBounds
        {
            get { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero); }
        }
        /// <summary>World-space box around the local bounds.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = localBounds;
                var world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                Vector3 e = local.extents;
                for (int i = 0; i < 8; i++)
                {
                    world.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                }
                return world;
            }
        }
        /// <summary>True when enabled, active and inside the view of an enabled camera.</summary>
        public bool isVisible
        {
            get
            {
                if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                // A renderer counts as seen when its bounding sphere (radius = length of the box's
                // extents) touches a camera's view, a looser test than Unity's, which also counts
                // shadow-casting and scene-view visibility.
                return Camera.allCameras.Any(c => c.Sees(b.center, b.extents.magnitude));
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        Mesh own;
        int ownedBy; // instance id of the filter that made `own` (a clone makes its own copy)
        public Mesh sharedMesh;
        public Mesh mesh
        {
            get
            {
                if (ownedBy != GetInstanceID() || own == null || own != sharedMesh)
                {
                    sharedMesh = own = sharedMesh != null ? Mesh.Copy(sharedMesh) : new Mesh();
                    ownedBy = GetInstanceID();
                }
                return own;
            }
            set { sharedMesh = own = value; ownedBy = GetInstanceID(); }
        }
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[] tris = new int[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public Bounds bounds;
        public int subMeshCount = 1;

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])value.Clone(); }
        public int vertexCount => verts.Length;

        internal static Mesh Copy(Mesh m) => new Mesh
        {
            name = m.name, verts = m.verts, tris = m.tris, normals = m.normals,
            uv = m.uv, colors = m.colors, bounds = m.bounds, subMeshCount = m.subMeshCount,
        };

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        /// <summary>
        /// The submesh index is ignored: every call replaces the one triangle list, unlike Unity,
        /// which keeps a list per submesh.
        /// </summary>
        public void SetTriangles(int[] t, int submesh) => triangles = t;
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
        public int[] GetTriangles(int submesh) => triangles;
        public void SetNormals(List<Vector3> n) => normals = n.ToArray();
        /// <summary>
        /// The channel is ignored, so every channel writes uv, unlike Unity, where channel 1 and up
        /// fill uv2 and beyond.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> u) => uv = u.ToArray();
        public void Clear(bool keepVertexLayout = true)
        {
            verts = new Vector3[0]; tris = new int[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0];
            bounds = default;
        }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }
        /// <summary>Each vertex's normal: the normalised sum of the face normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 f = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
                n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }
}
