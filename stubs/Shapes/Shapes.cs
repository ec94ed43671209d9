// Stand-in for the Shapes vector drawing library: draw calls are counted and kept per camera for its last frame (shown by `screen`), nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Shapes
{
    public enum ThicknessSpace { Meters, Pixels, Noots }
    public enum ShapesBlendMode { Opaque, Transparent, Additive, Multiplicative, Screen, Exclusion, LinearBurn, Subtractive, ColorDodge, ColorBurn }
    public enum ScaleMode { Uniform, Coordinate }
    public enum LineGeometry { Flat2D, Billboard, Volumetric3D }
    public enum LineEndCap { None, Square, Round }
    public enum DashType { Basic, Angled, Rounded }
    public enum DashSpace { Meters, Relative, FixedCount }
    public enum PolygonTriangulation { FastConvexOnly, EarClipping }
    public enum DiscType { Disc, Pie, Ring, Arc }

    public struct DashStyle
    {
        public DashType type;
        public DashSpace space;
        public float size, spacing, offset;
        public static DashStyle defaultDashStyle => new DashStyle { size = 4f, spacing = 4f };
        /// <summary>A dash pattern of count dashes over the line.</summary>
        public static DashStyle FixedDashCount(DashType type, float count, float offset = 0f)
        {
            var s = new DashStyle { type = type, space = DashSpace.FixedCount, size = count, spacing = count, offset = offset };
            return s;
        }
    }

    public class PolygonPath : IDisposable
    {
        public readonly List<Vector2> points = new List<Vector2>();
        public int Count => points.Count;
        public void AddPoint(Vector2 p) => points.Add(p);
        public void AddPoint(float x, float y) => points.Add(new Vector2(x, y));
        public void AddPoints(IEnumerable<Vector2> pts) => points.AddRange(pts);
        public void ClearAllPoints() => points.Clear();
        public void Dispose() => points.Clear();
    }

    /// <summary>Immediate-mode drawing state and calls; ShapeCount and CommandCount count what was asked.
    /// Each shape drawn in a Draw.Command(cam) scope is kept for that camera until the camera renders again.</summary>
    public static class Draw
    {
        static readonly Stack<Matrix4x4> matrices = new Stack<Matrix4x4>();
        static readonly Dictionary<Camera, List<string>> drawn = new Dictionary<Camera, List<string>>();
        static List<string> target;
        public static int ShapeCount { get; private set; }
        public static int CommandCount { get; private set; }
        /// <summary>Shapes drawn outside a Draw.Command scope (Shapes would drop them).</summary>
        public static int ShapesOutsideCommand { get; private set; }
        static int openCommands;

        public static Color Color = Color.white;
        public static float Thickness = 0.05f;
        public static ThicknessSpace ThicknessSpace;
        public static ShapesBlendMode BlendMode = ShapesBlendMode.Transparent;
        public static ScaleMode ScaleMode;
        public static CompareFunction ZTest = CompareFunction.LessEqual;
        public static float ZOffsetFactor, ZOffsetUnits;
        public static LineGeometry LineGeometry;
        public static LineEndCap LineEndCaps = LineEndCap.Round;
        public static Matrix4x4 Matrix = Matrix4x4.identity;
        public static bool UseDashes;
        public static DashStyle DashStyle = DashStyle.defaultDashStyle;
        public static float RingThickness = 0.05f, DiscRadius = 1f;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => RenderPipelineManager.beginCameraRendering += (ctx, cam) => drawn[cam] = new List<string>();

        /// <summary>What the camera drew in its last frame, one line a shape: kind, points after Draw.Matrix, size, colour.</summary>
        internal static IReadOnlyList<string> DrawnBy(Camera cam) => drawn.TryGetValue(cam, out var list) ? list : Array.Empty<string>();

        public static void ResetAllDrawStates()
        {
            Color = Color.white; Thickness = 0.05f; ThicknessSpace = ThicknessSpace.Meters; BlendMode = ShapesBlendMode.Transparent;
            ScaleMode = ScaleMode.Uniform; ZTest = CompareFunction.LessEqual; ZOffsetFactor = ZOffsetUnits = 0f;
            LineGeometry = LineGeometry.Flat2D; LineEndCaps = LineEndCap.Round; Matrix = Matrix4x4.identity;
            UseDashes = false; DashStyle = DashStyle.defaultDashStyle; RingThickness = 0.05f; DiscRadius = 1f;
        }
        public static void PushMatrix() => matrices.Push(Matrix);
        public static void PopMatrix() { if (matrices.Count > 0) Matrix = matrices.Pop(); }
        public static void ApplyMatrix(Matrix4x4 m) => Matrix = Matrix * m;

        /// <summary>
        /// The cameraEvent argument is ignored here: shapes are only recorded for the camera. In
        /// Shapes it picks the render pass in which the command buffer runs.
        /// </summary>
        public static IDisposable Command(Camera cam, RenderPassEvent cameraEvent = RenderPassEvent.BeforeRenderingPostProcessing)
        {
            CommandCount++;
            openCommands++;
            var outer = target;
            if (!drawn.TryGetValue(cam, out target)) drawn[cam] = target = new List<string>();
            return new Scope(() => { openCommands--; target = outer; });
        }
        public static IDisposable DashedScope() => DashedScope(DashStyle);
        public static IDisposable DashedScope(DashStyle style)
        {
            bool oldUse = UseDashes; DashStyle oldStyle = DashStyle;
            UseDashes = true; DashStyle = style;
            return new Scope(() => { UseDashes = oldUse; DashStyle = oldStyle; });
        }

        /// <summary>
        /// Only Draw.Matrix is applied to the recorded points. BlendMode, ZTest, UseDashes,
        /// DashStyle, LineGeometry, LineEndCaps and ThicknessSpace are not recorded, though Shapes
        /// uses them when it draws.
        /// </summary>
        static void Shape(string kind, string size, Color color, params Vector3[] points)
        {
            ShapeCount++;
            if (openCommands == 0) ShapesOutsideCommand++;
            else target.Add($"{kind} {string.Join(" ", points.Select(p => Matrix.MultiplyPoint3x4(p).ToString("0.##")))}{size} {color}");
        }
        static string F(float f) => f.ToString(CultureInfo.InvariantCulture);

        public static void Line(Vector3 start, Vector3 end) => Line(start, end, Thickness, Color);
        public static void Line(Vector3 start, Vector3 end, float thickness) => Line(start, end, thickness, Color);
        public static void Line(Vector3 start, Vector3 end, Color color) => Line(start, end, Thickness, color);
        public static void Line(Vector3 start, Vector3 end, float thickness, Color color) => Shape("line", " thickness " + F(thickness), color, start, end);
        /// <summary>
        /// colorEnd is ignored, so the line is recorded in colorStart alone, unlike Shapes, which
        /// draws a gradient from colorStart to colorEnd.
        /// </summary>
        public static void Line(Vector3 start, Vector3 end, Color colorStart, Color colorEnd) => Line(start, end, Thickness, colorStart);
        public static void Ring(Vector3 pos, float radius) => Ring(pos, radius, RingThickness);
        public static void Ring(Vector3 pos, float radius, float thickness) => Ring(pos, radius, thickness, Color);
        public static void Ring(Vector3 pos, float radius, float thickness, Color color) => Ring(pos, Quaternion.identity, radius, thickness, color);
        /// <summary>
        /// The rotation and thickness do not reach the recorded line, so rings of any orientation
        /// or width look alike here, unlike Shapes.
        /// </summary>
        public static void Ring(Vector3 pos, Quaternion rot, float radius, float thickness, Color color) => Shape("ring", " radius " + F(radius), color, pos);
        public static void Disc(Vector3 pos, float radius) => Disc(pos, radius, Color);
        public static void Disc(Vector3 pos, float radius, Color color) => Disc(pos, Quaternion.identity, radius, color);
        /// <summary>
        /// The rotation is ignored here, unlike Shapes, which orients the disc by it.
        /// </summary>
        public static void Disc(Vector3 pos, Quaternion rot, float radius, Color color) => Shape("disc", " radius " + F(radius), color, pos);
        public static void Rectangle(Vector3 pos, Vector2 size) => Rectangle(pos, size, Color);
        public static void Rectangle(Vector3 pos, Vector2 size, Color color) => Shape("rectangle", " size " + size.ToString("0.##"), color, pos);
        public static void Polygon(PolygonPath path) => Polygon(path, Color);
        public static void Polygon(PolygonPath path, Color color) => Polygon(path, PolygonTriangulation.FastConvexOnly, color);
        /// <summary>
        /// The triangulation argument is ignored, and the polygon is recorded as its raw points.
        /// </summary>
        public static void Polygon(PolygonPath path, PolygonTriangulation triangulation, Color color) => Shape("polygon", "", color, path.points.Select(p => (Vector3)p).ToArray());

        sealed class Scope : IDisposable
        {
            Action onDispose;
            public Scope(Action onDispose) { this.onDispose = onDispose; }
            public void Dispose() { onDispose?.Invoke(); onDispose = null; }
        }
    }

    /// <summary>Calls DrawShapes(camera) for each camera render while enabled.</summary>
    public class ImmediateModeShapeDrawer : MonoBehaviour
    {
        public virtual void OnEnable() => RenderPipelineManager.beginCameraRendering += DrawShapesSRP;
        public virtual void OnDisable() => RenderPipelineManager.beginCameraRendering -= DrawShapesSRP;
        void DrawShapesSRP(ScriptableRenderContext ctx, Camera cam) => DrawShapes(cam);
        public virtual void DrawShapes(Camera cam) { }
    }

    /// <summary>
    /// These components only hold their fields and render nothing, unlike Shapes, where a Disc or
    /// other ShapeRenderer draws itself.
    /// </summary>
    public class ShapeRenderer : MonoBehaviour
    {
        public Color Color = Color.white;
        public ShapesBlendMode BlendMode = ShapesBlendMode.Transparent;
        public CompareFunction ZTest = CompareFunction.LessEqual;
        public float ZOffsetFactor, ZOffsetUnits;
        public int SortingOrder;
    }

    public class Disc : ShapeRenderer
    {
        public DiscType Type = DiscType.Disc;
        public float Radius = 1f;
        public float Thickness = 0.5f;
        public ThicknessSpace ThicknessSpace;
        public float AngRadiansStart;
        public float AngRadiansEnd = Mathf.PI * 2f;
    }
}
