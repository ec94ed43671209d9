// Stand-in for UnityEngine's Rigidbody (headless physics, integrated in the fixed step by PhysicsWorld).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyConstraints constraints;
        public float maxAngularVelocity = 7f;
        public float maxDepenetrationVelocity = 1e32f;
        public float sleepThreshold = 0.005f;
        public Quaternion inertiaTensorRotation = Quaternion.identity;

        internal int serial;
        internal Vector3 linVel, angVel;
        internal Vector3 accel, deltaV, torque, torqueImpulse, angAccel, angDeltaV;
        internal bool sleeping;
        int quietSteps;
        bool hasMovePos, hasMoveRot;
        Vector3 movePos;
        Quaternion moveRot;
        bool customCom, customInertia;
        Vector3 com, inertia, stepCom, stepInertia = Vector3.one;

        protected internal override void OnComponentCreated() { PhysicsWorld.Add(this); }
        protected internal override void OnComponentDestroyed() { PhysicsWorld.Remove(this); }

        public Vector3 velocity { get => linVel; set { linVel = value; WakeUp(); } }
        public Vector3 angularVelocity { get => angVel; set { angVel = value; WakeUp(); } }
        /// <summary>
        /// The setter moves the Transform at once, while Unity moves the body and syncs the
        /// Transform only after the next physics step (unless transforms auto-sync). The rotation
        /// setter below behaves the same way.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }

        /// <summary>Centre of mass in the body's frame (rotation only); by default the volume-weighted centre of its colliders.</summary>
        public Vector3 centerOfMass
        {
            get => customCom ? com : AutoMassProperties(out _);
            set { com = value; customCom = true; }
        }
        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;
        /// <summary>Diagonal inertia; by default that of a solid box filling the colliders' bounds.</summary>
        public Vector3 inertiaTensor
        {
            // The default here is a box fitted to the colliders' bounds, whatever their shapes.
            // Unity builds the tensor from each collider's own shape, so spheres and capsules give
            // different values there. The 1e-4 floor in AutoMassProperties also has no counterpart
            // in Unity.
            get { if (customInertia) return inertia; AutoMassProperties(out Vector3 i); return i; }
            set { inertia = value; customInertia = true; }
        }
        public void ResetCenterOfMass() { customCom = false; }
        public void ResetInertiaTensor() { customInertia = false; }

        public void Sleep() { sleeping = true; linVel = angVel = Vector3.zero; }
        public void WakeUp() { sleeping = false; quietSteps = 0; }
        public bool IsSleeping() => sleeping;

        /// <summary>
        /// The target is applied at the start of the next fixed step as a plain teleport, and the
        /// velocity is left unchanged. For kinematic bodies, Unity instead moves the body towards
        /// the target over the step, so contacts see it as moving.
        /// </summary>
        public void MovePosition(Vector3 position) { movePos = position; hasMovePos = true; WakeUp(); }
        public void MoveRotation(Quaternion rot) { moveRot = rot; hasMoveRot = true; WakeUp(); }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            WakeUp();
            switch (mode)
            {
                case ForceMode.Force: accel += force / mass; break;
                case ForceMode.Acceleration: accel += force; break;
                case ForceMode.Impulse: deltaV += force / mass; break;
                default: deltaV += force; break;
            }
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);

        public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            WakeUp();
            switch (mode)
            {
                case ForceMode.Force: torque += t; break;
                case ForceMode.Acceleration: angAccel += t; break;
                case ForceMode.Impulse: torqueImpulse += t; break;
                default: angDeltaV += t; break;
            }
        }
        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
        public void AddRelativeTorque(Vector3 t, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * t, mode);

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        /// <summary>Force falling off linearly to zero at radius, pushing from the explosion to the nearest point of the body.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 target = worldCenterOfMass;
            float best = float.PositiveInfinity;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (!c.IsLive || c.attachedRigidbody != this) continue;
                Vector3 p = c.ClosestPoint(explosionPosition);
                float d = (p - explosionPosition).sqrMagnitude;
                if (d < best) { best = d; target = p; }
            }
            float dist = Vector3.Distance(target, explosionPosition);
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            Vector3 dir = target - (explosionPosition - Vector3.up * upwardsModifier);
            if (dir.sqrMagnitude < 1e-12f) dir = worldCenterOfMass - explosionPosition;
            if (dir.sqrMagnitude < 1e-12f) dir = Vector3.up;
            AddForceAtPosition(dir.normalized * (explosionForce * scale), target, mode);
        }

        internal Vector3 StepCom => transform.position + transform.rotation * stepCom;
        internal Vector3 StepPointVelocity(Vector3 worldPoint) => linVel + Vector3.Cross(angVel, worldPoint - StepCom);
        public Vector3 GetPointVelocity(Vector3 worldPoint) => linVel + Vector3.Cross(angVel, worldPoint - worldCenterOfMass);
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => GetPointVelocity(transform.TransformPoint(relativePoint));

        internal List<Collider> OwnColliders()
        {
            var list = new List<Collider>();
            foreach (Collider c in GetComponentsInChildren<Collider>())
                if (c.IsLive && !c.isTrigger && c.attachedRigidbody == this) list.Add(c);
            return list;
        }

        /// <summary>
        /// For example, one 1×2×4 box collider of mass 12 gives k = 1 and inertia (2²+4², 1²+4²,
        /// 1²+2²) = (20, 17, 5). Capsules and spheres also use their bounding box here, unlike
        /// Unity.
        /// </summary>
        Vector3 AutoMassProperties(out Vector3 inertiaOut)
        {
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 pos = transform.position, sum = Vector3.zero, min = Vector3.positiveInfinity, max = Vector3.negativeInfinity;
            float vol = 0f;
            foreach (Collider c in OwnColliders())
            {
                PhysShape s = c.GetShape();
                float v = s.IsBox ? 8f * s.Half.x * s.Half.y * s.Half.z
                    : Mathf.PI * s.Radius * s.Radius * (4f / 3f * s.Radius + Vector3.Distance(s.P0, s.P1));
                Vector3 local = inv * (s.Center - pos);
                sum += local * v;
                vol += v;
                Bounds b = PhysMath.ShapeBounds(s);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = inv * (new Vector3((i & 1) != 0 ? b.max.x : b.min.x, (i & 2) != 0 ? b.max.y : b.min.y, (i & 4) != 0 ? b.max.z : b.min.z) - pos);
                    min = Vector3.Min(min, corner);
                    max = Vector3.Max(max, corner);
                }
            }
            Vector3 size = vol > 0f || min.x <= max.x ? max - min : Vector3.one;
            float k = mass / 12f;
            inertiaOut = new Vector3(
                Math.Max(k * (size.y * size.y + size.z * size.z), 1e-4f),
                Math.Max(k * (size.x * size.x + size.z * size.z), 1e-4f),
                Math.Max(k * (size.x * size.x + size.y * size.y), 1e-4f));
            return vol > 0f ? sum / vol : Vector3.zero;
        }

        /// <summary>Angular velocity change from a world-space angular impulse (inertia as of this step).</summary>
        internal Vector3 InverseInertiaWorld(Vector3 angularImpulse)
        {
            Quaternion frame = transform.rotation * inertiaTensorRotation;
            Vector3 I = stepInertia, l = Quaternion.Inverse(frame) * angularImpulse;
            return frame * new Vector3(l.x / I.x, l.y / I.y, l.z / I.z);
        }

        /// <summary>First half of a fixed step: pending moves, then forces, gravity and drag change the velocities.</summary>
        internal void IntegrateVelocity(float dt)
        {
            if (hasMovePos) transform.position = movePos;
            if (hasMoveRot) transform.rotation = moveRot;
            hasMovePos = hasMoveRot = false;
            Vector3 autoCom = customCom && customInertia ? com : AutoMassProperties(out stepInertia);
            stepCom = customCom ? com : autoCom;
            if (customInertia) stepInertia = inertia;
            if (!isKinematic && !sleeping)
            {
                linVel += (accel + (useGravity ? Physics.gravity : Vector3.zero)) * dt + deltaV;
                linVel *= 1f / (1f + drag * dt);
                Vector3 angImpulse = torque * dt + torqueImpulse;
                if (angImpulse.sqrMagnitude > 0f) angVel += InverseInertiaWorld(angImpulse);
                angVel += angAccel * dt + angDeltaV;
                angVel *= 1f / (1f + angularDrag * dt);
                ApplyConstraints();
            }
            accel = deltaV = torque = torqueImpulse = angAccel = angDeltaV = Vector3.zero;
        }

        void ApplyConstraints()
        {
            if (angVel.magnitude > maxAngularVelocity) angVel = angVel.normalized * maxAngularVelocity;
            var f = constraints;
            if ((f & RigidbodyConstraints.FreezePositionX) != 0) linVel.x = 0f;
            if ((f & RigidbodyConstraints.FreezePositionY) != 0) linVel.y = 0f;
            if ((f & RigidbodyConstraints.FreezePositionZ) != 0) linVel.z = 0f;
            if ((f & RigidbodyConstraints.FreezeRotationX) != 0) angVel.x = 0f;
            if ((f & RigidbodyConstraints.FreezeRotationY) != 0) angVel.y = 0f;
            if ((f & RigidbodyConstraints.FreezeRotationZ) != 0) angVel.z = 0f;
        }

        /// <summary>Second half: moves and turns the body about its centre of mass by the (contact-solved) velocities.</summary>
        internal void IntegratePosition(float dt, out Vector3 oldCom, out Vector3 newCom)
        {
            oldCom = newCom = transform.position + transform.rotation * stepCom;
            if (isKinematic || sleeping) return;
            ApplyConstraints();
            // Like PhysX, a body whose mass-normalised kinetic energy stays under sleepThreshold falls asleep.
            quietSteps = 0.5f * (linVel.sqrMagnitude + angVel.sqrMagnitude) < sleepThreshold ? quietSteps + 1 : 0;
            if (quietSteps >= 20) { Sleep(); return; }
            newCom = oldCom + linVel * dt;
            Quaternion rot = transform.rotation;
            float w = angVel.magnitude;
            if (w > 1e-9f) rot = (Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angVel / w) * rot).normalized;
            transform.SetPositionAndRotation(newCom - rot * stepCom, rot);
        }
    }
}
