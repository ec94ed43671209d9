// Stand-in for the engine's physics scene: registry of colliders and bodies, the fixed step, contacts and OnCollision/OnTrigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        const float Margin = 0.01f, Slop = 0.001f;
        const int Iterations = 8;
        const float WideSize = 100f;
        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static int nextSerial;
        static Dictionary<long, Pair> previous = new Dictionary<long, Pair>();

        /// <summary>A touching pair: A belongs to a body; n points from B to A; gap &lt; 0 is overlap.</summary>
        class Pair
        {
            public Collider A, B;
            public Rigidbody BodyA, BodyB;
            public bool Trigger;
            public Vector3 N, Impulse, RelVel, Mid;
            public float Gap, InvA, InvB, Mu;
            public Vector3[] Points;
            public float[] Extra;
            public float[] Target, NormalAcc;
            public Vector3[] FrictionAcc;
            public List<ContactPoint> Contacts = new List<ContactPoint>();
        }

#pragma warning disable CA2255
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() { PlayerLoopHost.PhysicsStep += () => { if (Physics.autoSimulation) Step(Time.fixedDeltaTime); }; }
#pragma warning restore CA2255

        public static void Add(Collider c) { c.serial = ++nextSerial; if (!colliders.Contains(c)) colliders.Add(c); }
        public static void Remove(Collider c) { colliders.Remove(c); }
        public static void Add(Rigidbody b) { b.serial = ++nextSerial; if (!bodies.Contains(b)) bodies.Add(b); }
        public static void Remove(Rigidbody b) { bodies.Remove(b); }

        public static List<Collider> LiveColliders()
        {
            var list = new List<Collider>(colliders.Count);
            foreach (Collider c in colliders) if (c.IsLive) list.Add(c);
            return list;
        }

        static bool Dynamic(Rigidbody b) => b != null && !b.isKinematic;
        static bool Awake(Rigidbody b) => Dynamic(b) && !b.sleeping;
        static GameObject Receiver(Collider c, Rigidbody b) => b != null ? b.gameObject : c.gameObject;

        static PhysShape Grow(PhysShape s, float m)
        {
            if (s.IsBox) s.Half += Vector3.one * m; else s.Radius += m;
            return s;
        }

        /// <summary>
        /// One step: forces change velocities; contacts are found; a few sequential-impulse passes over every
        /// contact remove closing velocity (bounce above the threshold, Coulomb friction); overlaps are pushed
        /// out; bodies move; then OnCollision/OnTrigger Enter, Stay and Exit are sent.
        /// </summary>
        public static void Step(float dt)
        {
            if (dt <= 0f || (bodies.Count == 0 && previous.Count == 0)) return;
            var live = LiveColliders();
            foreach (Collider c in live) c.stepBody = c.attachedRigidbody;
            var active = new List<Rigidbody>();
            foreach (Rigidbody b in bodies.ToArray())
                if (b != null && b.gameObject.activeInHierarchy) { active.Add(b); b.IntegrateVelocity(dt); }
            foreach (Collider c in live)
            {
                c.stepShape = c.GetShape();
                c.stepBounds = PhysMath.ShapeBounds(c.stepShape);
            }

            var current = new Dictionary<long, Pair>();
            var solid = new List<Pair>();
            var points = new List<Vector3>();
            var extra = new List<float>();
            // Broad phase: narrow colliders sorted by their low x; wide ones (the ground) are always tried.
            var wide = new List<Collider>();
            var narrow = new List<Collider>();
            float widest = 0f;
            foreach (Collider c in live)
            {
                bool isWide = c.stepBounds.size.x > WideSize;
                (isWide ? wide : narrow).Add(c);
                if (!isWide) widest = Math.Max(widest, c.stepBounds.size.x);
            }
            narrow.Sort((x, y) => x.stepBounds.min.x.CompareTo(y.stepBounds.min.x));
            var lows = narrow.ConvertAll(c => c.stepBounds.min.x);
            var candidates = new List<Collider>();
            foreach (Collider a in live)
            {
                Rigidbody ba = a.stepBody;
                if (ba == null || !ba.detectCollisions) continue;
                candidates.Clear();
                candidates.AddRange(wide);
                float low = a.stepBounds.min.x - widest - Margin, high = a.stepBounds.max.x + Margin;
                int start = lows.BinarySearch(low);
                start = start < 0 ? ~start : start;
                while (start > 0 && lows[start - 1] >= low) start--;
                for (int k = start; k < narrow.Count && lows[k] <= high; k++) candidates.Add(narrow[k]);
                foreach (Collider b in candidates)
                {
                    Rigidbody bb = b.stepBody;
                    if (b == a || bb == ba || (bb != null && (!bb.detectCollisions || bb.serial < ba.serial))) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !Dynamic(ba) && !Dynamic(bb)) continue;
                    if (!PhysMath.Overlaps(a.stepBounds, b.stepBounds, Margin) || !Physics.Collides(a, b)) continue;
                    float grow = trigger ? 0f : Margin * 0.5f;
                    if (!PhysMath.Contact(Grow(a.stepShape, grow), Grow(b.stepShape, grow), out Vector3 n, out float depth, points, extra)) continue;
                    var pair = new Pair { A = a, B = b, BodyA = ba, BodyB = bb, Trigger = trigger, N = n, Gap = 2f * grow - depth, Points = points.ToArray(), Extra = extra.ToArray() };
                    current[((long)a.serial << 32) | (uint)b.serial] = pair;
                    if (!trigger) { Prepare(pair, dt); solid.Add(pair); }
                }
            }
            // Passes alternate direction so that the order of contacts does not turn symmetric stacks.
            for (int iter = 0; iter < Iterations; iter++)
                for (int k = 0; k < solid.Count; k++) SolveVelocity(solid[iter % 2 == 0 ? k : solid.Count - 1 - k], iter % 2 == 1);
            foreach (Pair p in solid) Finish(p);
            foreach (Rigidbody b in active)
            {
                if (b == null) continue;
                b.IntegratePosition(dt, out Vector3 oldCom, out Vector3 newCom);
                // Every non-kinematic body that detects collisions is swept here, whatever its
                // collisionDetectionMode, whenever it travels at least half its smallest collider
                // extent in one step. In Unity only bodies set to a continuous mode get such a
                // sweep, and a discrete body can pass through thin colliders.
                if (b.detectCollisions && !b.isKinematic) Sweep(b, live, oldCom, newCom);
            }

            var messages = new List<(GameObject, string, object)>();
            // Stay goes out every step for every pair still touching, sleeping bodies included.
            // Unity does not call OnCollisionStay or OnTriggerStay for sleeping rigidbodies.
            foreach (var kv in current) Messages(kv.Value, previous.ContainsKey(kv.Key) ? "Stay" : "Enter", messages);
            foreach (var kv in previous)
                if (!current.ContainsKey(kv.Key))
                {
                    kv.Value.Contacts.Clear();
                    kv.Value.Impulse = Vector3.zero;
                    Messages(kv.Value, "Exit", messages);
                }
            previous = current;
            foreach (var (go, message, arg) in messages)
                if (go != null) PlayerLoopHost.SendToBehaviours(go, message, arg);
        }

        static Vector3 RelVel(Pair p, Vector3 at) => p.BodyA.StepPointVelocity(at) - (p.BodyB != null ? p.BodyB.StepPointVelocity(at) : Vector3.zero);

        static void Prepare(Pair p, float dt)
        {
            int m = p.Points.Length;
            foreach (Vector3 v in p.Points) p.Mid += v;
            p.Mid /= Math.Max(1, m);
            p.RelVel = -RelVel(p, p.Mid);
            // An awake body touching a sleeping one wakes it; a sleeping body does not move.
            if (Awake(p.BodyA) && Dynamic(p.BodyB) && p.BodyB.sleeping) p.BodyB.WakeUp();
            if (Awake(p.BodyB) && p.BodyA.sleeping) p.BodyA.WakeUp();
            p.InvA = Awake(p.BodyA) ? 1f / Mathf.Max(p.BodyA.mass, 1e-6f) : 0f;
            p.InvB = Awake(p.BodyB) ? 1f / Mathf.Max(p.BodyB.mass, 1e-6f) : 0f;
            PhysicMaterial ma = p.A.sharedMaterial, mb = p.B.sharedMaterial;
            // Bounciness and dynamic friction are always averaged here, and a collider without a
            // material counts as 0 and 0.6, matching Unity's default material. Unity also honours
            // each material's frictionCombine and bounceCombine modes and its staticFriction, all
            // of which this stub ignores.
            float bounce = ((ma != null ? ma.bounciness : 0f) + (mb != null ? mb.bounciness : 0f)) * 0.5f;
            p.Mu = ((ma != null ? ma.dynamicFriction : 0.6f) + (mb != null ? mb.dynamicFriction : 0.6f)) * 0.5f;
            p.Target = new float[m];
            p.NormalAcc = new float[m];
            p.FrictionAcc = new Vector3[m];
            for (int i = 0; i < m; i++)
            {
                float vn0 = Vector3.Dot(RelVel(p, p.Points[i]), p.N);
                // Closing is allowed up to the remaining gap; a fast approach into touch bounces.
                float gap = p.Gap + p.Extra[i];
                p.Target[i] = gap > 0f ? -gap / dt : -vn0 >= Physics.bounceThreshold ? -bounce * vn0 : 0f;
            }
        }

        static void SolveVelocity(Pair p, bool backwards)
        {
            if (p.InvA + p.InvB <= 0f) return;
            Vector3 comA = p.BodyA.StepCom, comB = p.BodyB != null ? p.BodyB.StepCom : Vector3.zero;
            for (int k = 0; k < p.Points.Length; k++)
            {
                int i = backwards ? p.Points.Length - 1 - k : k;
                Vector3 rA = p.Points[i] - comA, rB = p.Points[i] - comB;
                float vn = Vector3.Dot(RelVel(p, p.Points[i]), p.N);
                float acc = Mathf.Max(0f, p.NormalAcc[i] + (p.Target[i] - vn) / EffectiveInverseMass(p, rA, rB, p.N));
                Apply(p, rA, rB, p.N * (acc - p.NormalAcc[i]));
                p.NormalAcc[i] = acc;
                Vector3 rel = RelVel(p, p.Points[i]), vt = rel - p.N * Vector3.Dot(rel, p.N);
                float vtMag = vt.magnitude;
                if (vtMag < 1e-6f) continue;
                Vector3 f = p.FrictionAcc[i] - vt / EffectiveInverseMass(p, rA, rB, vt / vtMag);
                if (f.magnitude > p.Mu * acc) f = f.normalized * (p.Mu * acc);
                Apply(p, rA, rB, f - p.FrictionAcc[i]);
                p.FrictionAcc[i] = f;
            }
        }

        /// <summary>Totals the impulse, wakes a pushed body and moves overlapping bodies apart (a pseudo-impulse at the contacts' middle).</summary>
        static void Finish(Pair p)
        {
            for (int i = 0; i < p.Points.Length; i++) p.Impulse += p.N * p.NormalAcc[i] + p.FrictionAcc[i];
            if (p.InvA + p.InvB > 0f && -p.Gap > Slop)
            {
                Vector3 comA = p.BodyA.StepCom, comB = p.BodyB != null ? p.BodyB.StepCom : Vector3.zero;
                Vector3 mA = p.Mid - comA, mB = p.Mid - comB;
                float push = (-p.Gap - Slop) / EffectiveInverseMass(p, mA, mB, p.N);
                if (p.InvA > 0f) Shift(p.BodyA, p.N * (push * p.InvA), p.BodyA.InverseInertiaWorld(Vector3.Cross(mA, p.N * push)), comA);
                if (p.InvB > 0f) Shift(p.BodyB, -p.N * (push * p.InvB), -p.BodyB.InverseInertiaWorld(Vector3.Cross(mB, p.N * push)), comB);
            }
            foreach (Vector3 v in p.Points)
                p.Contacts.Add(new ContactPoint { m_Point = v, m_Normal = p.N, m_Impulse = p.Impulse / p.Points.Length, m_This = p.A, m_Other = p.B, m_Separation = p.Gap });
        }

        static void Apply(Pair p, Vector3 rA, Vector3 rB, Vector3 impulse)
        {
            if (p.InvA > 0f) { p.BodyA.linVel += impulse * p.InvA; p.BodyA.angVel += p.BodyA.InverseInertiaWorld(Vector3.Cross(rA, impulse)); }
            if (p.InvB > 0f) { p.BodyB.linVel -= impulse * p.InvB; p.BodyB.angVel -= p.BodyB.InverseInertiaWorld(Vector3.Cross(rB, impulse)); }
        }

        static float EffectiveInverseMass(Pair p, Vector3 rA, Vector3 rB, Vector3 dir)
        {
            float k = p.InvA + p.InvB;
            if (p.InvA > 0f) k += Vector3.Dot(dir, Vector3.Cross(p.BodyA.InverseInertiaWorld(Vector3.Cross(rA, dir)), rA));
            if (p.InvB > 0f) k += Vector3.Dot(dir, Vector3.Cross(p.BodyB.InverseInertiaWorld(Vector3.Cross(rB, dir)), rB));
            return k;
        }

        /// <summary>Moves the body by delta and turns it by the small rotation vector turn (radians) about its centre of mass.</summary>
        static void Shift(Rigidbody body, Vector3 delta, Vector3 turn, Vector3 com)
        {
            Transform t = body.transform;
            Quaternion rot = t.rotation;
            float angle = turn.magnitude;
            if (angle > 1e-7f) rot = (Quaternion.AngleAxis(angle * Mathf.Rad2Deg, turn / angle) * rot).normalized;
            Vector3 local = Quaternion.Inverse(t.rotation) * (t.position - com);
            t.SetPositionAndRotation(com + delta + rot * local, rot);
        }

        static void Messages(Pair p, string stage, List<(GameObject, string, object)> output)
        {
            if (p.Trigger)
            {
                // The trigger message goes to each collider's object, and to its body's object when that differs.
                foreach (var (self, body, other) in new[] { (p.A, p.BodyA, p.B), (p.B, p.BodyB, p.A) })
                {
                    if (self == null) continue;
                    output.Add((self.gameObject, "OnTrigger" + stage, other));
                    if (body != null && body.gameObject != self.gameObject) output.Add((body.gameObject, "OnTrigger" + stage, other));
                }
                return;
            }
            var forA = new Collision { m_Collider = p.B, m_RelativeVelocity = p.RelVel, m_Impulse = p.Impulse, m_Contacts = p.Contacts.ToArray() };
            var flipped = new ContactPoint[p.Contacts.Count];
            for (int i = 0; i < flipped.Length; i++)
            {
                ContactPoint c = p.Contacts[i];
                flipped[i] = new ContactPoint { m_Point = c.m_Point, m_Normal = -c.m_Normal, m_Impulse = -c.m_Impulse, m_This = p.B, m_Other = p.A, m_Separation = c.m_Separation };
            }
            var forB = new Collision { m_Collider = p.A, m_RelativeVelocity = -p.RelVel, m_Impulse = -p.Impulse, m_Contacts = flipped };
            if (p.A != null) output.Add((Receiver(p.A, p.BodyA), "OnCollision" + stage, forA));
            if (p.B != null) output.Add((Receiver(p.B, p.BodyB), "OnCollision" + stage, forB));
        }

        /// <summary>Stops a fast body from passing through a collider within one step: its centre is brought back to the first surface on its path.</summary>
        static void Sweep(Rigidbody b, List<Collider> live, Vector3 from, Vector3 to)
        {
            Vector3 move = to - from;
            float travel = move.magnitude;
            if (travel < 1e-4f) return;
            var own = new List<Collider>();
            float smallest = float.PositiveInfinity;
            foreach (Collider c in live)
                if (c.stepBody == b && !c.isTrigger)
                {
                    own.Add(c);
                    Vector3 size = c.bounds.size;
                    smallest = Math.Min(smallest, Math.Min(size.x, Math.Min(size.y, size.z)));
                }
            if (own.Count == 0 || travel < smallest * 0.5f) return;
            var hits = Physics.Cast(from, move, 0f, travel, Physics.AllLayers, QueryTriggerInteraction.Ignore, c =>
            {
                if (c.stepBody == b) return false;
                foreach (Collider o in own) if (Physics.Collides(o, c)) return true;
                return false;
            });
            if (hits.Count > 0) b.transform.position -= move.normalized * (travel - hits[0].distance);
        }
    }
}
