// Stand-in geometry for UnityEngine's physics: closest points, ray casts and contacts of boxes, spheres and capsules.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PhysMath
    {
        public static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        public static Bounds ShapeBounds(PhysShape s)
        {
            if (s.IsBox)
            {
                Vector3 e = Abs(s.Rotation * new Vector3(s.Half.x, 0f, 0f)) + Abs(s.Rotation * new Vector3(0f, s.Half.y, 0f)) + Abs(s.Rotation * new Vector3(0f, 0f, s.Half.z));
                return new Bounds(s.Center, e * 2f);
            }
            Vector3 r = Vector3.one * s.Radius;
            Bounds b = new Bounds((s.P0 + s.P1) * 0.5f, Vector3.zero);
            b.SetMinMax(Vector3.Min(s.P0, s.P1) - r, Vector3.Max(s.P0, s.P1) + r);
            return b;
        }

        public static bool Overlaps(Bounds a, Bounds b, float margin = 0f) =>
            a.min.x <= b.max.x + margin && a.max.x >= b.min.x - margin && a.min.y <= b.max.y + margin &&
            a.max.y >= b.min.y - margin && a.min.z <= b.max.z + margin && a.max.z >= b.min.z - margin;

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        static Vector3 BoxClamp(PhysShape s, Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(s.Rotation) * (p - s.Center);
            l = new Vector3(Mathf.Clamp(l.x, -s.Half.x, s.Half.x), Mathf.Clamp(l.y, -s.Half.y, s.Half.y), Mathf.Clamp(l.z, -s.Half.z, s.Half.z));
            return s.Center + s.Rotation * l;
        }

        /// <summary>Closest point of the shape to p; p itself when p is inside.</summary>
        public static Vector3 Closest(PhysShape s, Vector3 p)
        {
            if (s.IsBox) return BoxClamp(s, p);
            Vector3 q = ClosestOnSegment(s.P0, s.P1, p);
            Vector3 d = p - q;
            return d.magnitude <= s.Radius ? p : q + d.normalized * s.Radius;
        }

        /// <summary>Ray (unit dir) against the shape grown by inflate; misses when the origin starts inside.</summary>
        public static bool RayShape(PhysShape s, Vector3 o, Vector3 d, float inflate, out float t, out Vector3 normal, float maxDistance = float.PositiveInfinity)
        {
            t = 0f;
            normal = Vector3.zero;
            // Quick reject by the shape's bounding sphere.
            Vector3 mid = s.IsBox ? s.Center : (s.P0 + s.P1) * 0.5f;
            float reach = (s.IsBox ? s.Half.magnitude : (s.P1 - s.P0).magnitude * 0.5f + s.Radius) + inflate;
            float along = Mathf.Clamp(Vector3.Dot(mid - o, d), 0f, maxDistance);
            if ((o + d * along - mid).sqrMagnitude > reach * reach) return false;
            if (s.IsBox)
            {
                Quaternion inv = Quaternion.Inverse(s.Rotation);
                Vector3 lo = inv * (o - s.Center), ld = inv * d, h = s.Half + Vector3.one * inflate;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                int axis = -1;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(ld[i]) < 1e-9f)
                    {
                        if (Math.Abs(lo[i]) > h[i]) return false;
                        continue;
                    }
                    float t1 = (-h[i] - lo[i]) / ld[i], t2 = (h[i] - lo[i]) / ld[i];
                    if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                    if (t1 > tmin) { tmin = t1; axis = i; }
                    if (t2 < tmax) tmax = t2;
                    if (tmin > tmax) return false;
                }
                if (axis < 0 || tmin < 0f) return false;
                Vector3 ln = Vector3.zero;
                ln[axis] = ld[axis] > 0f ? -1f : 1f;
                t = tmin;
                normal = s.Rotation * ln;
                return true;
            }
            float r = s.Radius + inflate;
            if ((o - ClosestOnSegment(s.P0, s.P1, o)).sqrMagnitude < r * r) return false;
            float best = float.PositiveInfinity;
            Vector3 ba = s.P1 - s.P0, oa = o - s.P0;
            float baba = Vector3.Dot(ba, ba);
            if (baba > 1e-12f)
            {
                float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
                float a = baba - bard * bard, b = baba * rdoa - baoa * bard, c = baba * oaoa - baoa * baoa - r * r * baba;
                float h = b * b - a * c;
                if (a > 1e-12f && h >= 0f)
                {
                    float tc = (-b - (float)Math.Sqrt(h)) / a, y = baoa + tc * bard;
                    if (tc >= 0f && y > 0f && y < baba) { best = tc; normal = (oa + d * tc - ba * (y / baba)) / r; }
                }
            }
            foreach (Vector3 cap in new[] { s.P0, s.P1 })
            {
                Vector3 oc = o - cap;
                float b = Vector3.Dot(d, oc), c = Vector3.Dot(oc, oc) - r * r, h = b * b - c;
                if (h < 0f) continue;
                float tc = -b - (float)Math.Sqrt(h);
                if (tc >= 0f && tc < best) { best = tc; normal = (o + d * tc - cap) / r; }
            }
            if (float.IsPositiveInfinity(best)) return false;
            t = best;
            return true;
        }

        public static RaycastHit MakeHit(Collider c, Vector3 o, Vector3 d, float t, Vector3 n, float sweepRadius) => new RaycastHit
        {
            point = o + d * t - n * sweepRadius, normal = n, distance = t, m_Collider = c
        };

        static Vector3[] Corners(PhysShape s)
        {
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++)
                v[i] = s.Center + s.Rotation * new Vector3((i & 1) != 0 ? s.Half.x : -s.Half.x, (i & 2) != 0 ? s.Half.y : -s.Half.y, (i & 4) != 0 ? s.Half.z : -s.Half.z);
            return v;
        }

        /// <summary>
        /// Contact between shapes a and b, with for each point how much farther apart it is than the deepest one. normal points from b to a (the way to push a out), depth is the
        /// overlap, points are where they touch.
        /// </summary>
        public static bool Contact(PhysShape a, PhysShape b, out Vector3 normal, out float depth, List<Vector3> points, List<float> extra)
        {
            points.Clear();
            extra.Clear();
            if (a.IsBox && !b.IsBox)
            {
                if (!Contact(b, a, out normal, out depth, points, extra)) return false;
                for (int i = 0; i < points.Count; i++) points[i] -= normal * depth;
                normal = -normal;
                return true;
            }
            if (!a.IsBox) return RoundContact(a, b, out normal, out depth, points, extra);
            return BoxBox(a, b, out normal, out depth, points, extra);
        }

        static bool RoundContact(PhysShape a, PhysShape b, out Vector3 normal, out float depth, List<Vector3> points, List<float> extra)
        {
            normal = Vector3.up;
            depth = 0f;
            Vector3 q, c;
            if (!b.IsBox)
            {
                SegmentSegment(a.P0, a.P1, b.P0, b.P1, out q, out c);
                Vector3 d = q - c;
                float dist = d.magnitude, sum = a.Radius + b.Radius;
                if (dist >= sum) return false;
                if (dist > 1e-6f) normal = d / dist;
                depth = sum - dist;
                points.Add(c + normal * b.Radius);
                extra.Add(0f);
                return true;
            }
            q = (a.P0 + a.P1) * 0.5f;
            for (int i = 0; i < 4; i++) q = ClosestOnSegment(a.P0, a.P1, BoxClamp(b, q));
            c = BoxClamp(b, q);
            Vector3 off = q - c;
            float dd = off.magnitude;
            if (dd > 1e-5f)
            {
                if (dd >= a.Radius) return false;
                normal = off / dd;
                depth = a.Radius - dd;
                points.Add(c);
                extra.Add(0f);
                // A capsule lying along the face touches along its length: add its ends when they touch too.
                foreach (Vector3 end in new[] { a.P0, a.P1 })
                {
                    Vector3 ce = BoxClamp(b, end);
                    float de = (end - ce).magnitude;
                    if (de > 1e-5f && de < a.Radius && (ce - c).sqrMagnitude > 1e-4f) { points.Add(ce); extra.Add(Math.Max(0f, depth - (a.Radius - de))); }
                }
                return true;
            }
            // The segment point is inside the box: leave by the nearest face.
            Vector3 l = Quaternion.Inverse(b.Rotation) * (q - b.Center);
            int axis = 0;
            float pen = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float p = b.Half[i] - Math.Abs(l[i]);
                if (p < pen) { pen = p; axis = i; }
            }
            Vector3 ln = Vector3.zero;
            ln[axis] = l[axis] >= 0f ? 1f : -1f;
            normal = b.Rotation * ln;
            depth = pen + a.Radius;
            points.Add(q + normal * pen);
            extra.Add(0f);
            return true;
        }

        static bool BoxBox(PhysShape a, PhysShape b, out Vector3 normal, out float depth, List<Vector3> points, List<float> extra)
        {
            normal = Vector3.up;
            depth = float.PositiveInfinity;
            var ax = new[] { a.Rotation * Vector3.right, a.Rotation * Vector3.up, a.Rotation * Vector3.forward };
            var bx = new[] { b.Rotation * Vector3.right, b.Rotation * Vector3.up, b.Rotation * Vector3.forward };
            Vector3 delta = a.Center - b.Center;
            for (int k = 0; k < 15; k++)
            {
                Vector3 L = k < 3 ? ax[k] : k < 6 ? bx[k - 3] : Vector3.Cross(ax[(k - 6) / 3], bx[(k - 6) % 3]);
                float len = L.magnitude;
                if (len < 1e-4f) continue;
                L /= len;
                float ra = 0f, rb = 0f;
                for (int i = 0; i < 3; i++)
                {
                    ra += Math.Abs(Vector3.Dot(L, ax[i])) * a.Half[i];
                    rb += Math.Abs(Vector3.Dot(L, bx[i])) * b.Half[i];
                }
                float dist = Vector3.Dot(delta, L), overlap = ra + rb - Math.Abs(dist);
                if (overlap < 0f) return false;
                // Edge axes must be clearly better to win, so resting faces keep face normals.
                if ((k < 6 ? overlap : overlap * 1.05f + 1e-3f) < depth)
                {
                    depth = overlap;
                    normal = dist >= 0f ? L : -L;
                }
            }
            // Manifold: corners of each box on its deepest side (within a tolerance) that lie over the other box.
            FeatureCorners(a, b, -normal, points, extra);
            FeatureCorners(b, a, normal, points, extra);
            if (points.Count == 0) { points.Add(BoxClamp(b, a.Center)); extra.Add(0f); }
            return true;
        }

        static void FeatureCorners(PhysShape box, PhysShape other, Vector3 into, List<Vector3> points, List<float> extra)
        {
            const float tol = 0.02f;
            Vector3[] corners = Corners(box);
            float deepest = float.NegativeInfinity;
            foreach (Vector3 v in corners) deepest = Math.Max(deepest, Vector3.Dot(v, into));
            PhysShape grown = other;
            grown.Half += Vector3.one * tol;
            foreach (Vector3 v in corners)
            {
                if (Vector3.Dot(v, into) < deepest - tol) continue;
                Vector3 w = v - into * Vector3.Dot(v - other.Center, into);
                if ((BoxClamp(grown, w) - w).sqrMagnitude < 1e-8f) { points.Add(v); extra.Add(deepest - Vector3.Dot(v, into)); }
            }
        }

        static void SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r), s, t;
            if (a < 1e-12f && e < 1e-12f) { c1 = p1; c2 = p2; return; }
            if (a < 1e-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1e-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), den = a * e - b * b;
                    s = den > 1e-12f ? Mathf.Clamp01((b * f - c * e) / den) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }
    }
}
