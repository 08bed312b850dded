// Stand-in for UnityEngine.Rigidbody (rigid-body state, forces and integration), written for the .NET build.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> registry = new List<Rigidbody>();

        Vector3 m_Velocity, m_AngularVelocity;
        float m_Mass = 1f, m_Drag, m_AngularDrag = 0.05f, m_MaxAngularVelocity = 7f;
        bool m_Sleeping;
        Vector3 m_CenterOfMass, m_InertiaTensor = Vector3.one;
        bool m_CustomCenterOfMass, m_CustomInertia;
        int m_MassPropsStep = -1;
        Quaternion m_InertiaRotation = Quaternion.identity;
        // Accumulated until the next simulation step: linear/angular acceleration and instant velocity change.
        Vector3 m_AccLinear, m_DeltaLinear, m_AccAngular, m_DeltaAngular;
        bool m_HasMovePosition, m_HasMoveRotation;
        Vector3 m_MovePosition;
        Quaternion m_MoveRotation;

        public Rigidbody() { registry.Add(this); }

        public Vector3 velocity { get => m_Velocity; set { m_Velocity = value; m_Sleeping = false; } }
        public Vector3 angularVelocity { get => m_AngularVelocity; set { m_AngularVelocity = value; m_Sleeping = false; } }
        public float mass { get => m_Mass; set => m_Mass = Mathf.Max(value, 1e-7f); }
        public float drag { get => m_Drag; set => m_Drag = Mathf.Max(0f, value); }
        public float angularDrag { get => m_AngularDrag; set => m_AngularDrag = Mathf.Max(0f, value); }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float maxAngularVelocity { get => m_MaxAngularVelocity; set => m_MaxAngularVelocity = Mathf.Max(0f, value); }
        public float maxDepenetrationVelocity { get; set; } = 1e32f;
        /// <summary>
        /// This body sleeps only after Sleep() is called, since nothing else in this class sets the
        /// sleeping flag; Unity also puts a body to sleep on its own once its mass-normalised
        /// kinetic energy stays below this threshold.
        /// </summary>
        public float sleepThreshold { get; set; } = 0.005f;
        public int solverIterations { get; set; } = 6;
        public int solverVelocityIterations { get; set; } = 1;

        // Centre of mass is in the body's frame (position + rotation, no scale), as PhysX keeps it.
        public Vector3 centerOfMass
        {
            get { UpdateMassProperties(); return m_CenterOfMass; }
            set { m_CenterOfMass = value; m_CustomCenterOfMass = true; }
        }
        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;
        public void ResetCenterOfMass() { m_CustomCenterOfMass = false; m_MassPropsStep = -1; }
        public Vector3 inertiaTensor
        {
            get { UpdateMassProperties(); return m_InertiaTensor; }
            set { m_InertiaTensor = value; m_CustomInertia = true; }
        }
        public Quaternion inertiaTensorRotation { get => m_InertiaRotation; set => m_InertiaRotation = value; }
        public void ResetInertiaTensor() { m_CustomInertia = false; m_InertiaRotation = Quaternion.identity; m_MassPropsStep = -1; }
        /// <summary>
        /// This is empty in this stub, so mass never changes; Unity computes the mass from this
        /// density and the volume of the attached colliders.
        /// </summary>
        public void SetDensity(float density) { }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// The stored pose is applied as a plain teleport at the start of the next Integrate and
        /// leaves velocity untouched; Unity moves a kinematic body there over the step so that it
        /// can push other bodies along the way.
        /// </summary>
        public void MovePosition(Vector3 position) { m_MovePosition = position; m_HasMovePosition = true; m_Sleeping = false; }
        public void MoveRotation(Quaternion rot) { m_MoveRotation = rot; m_HasMoveRotation = true; m_Sleeping = false; }

        public bool IsSleeping() => m_Sleeping;
        public void Sleep() { m_Sleeping = true; m_Velocity = m_AngularVelocity = Vector3.zero; }
        public void WakeUp() { m_Sleeping = false; }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: m_AccLinear += force / m_Mass; break;
                case ForceMode.Acceleration: m_AccLinear += force; break;
                case ForceMode.Impulse: m_DeltaLinear += force / m_Mass; break;
                case ForceMode.VelocityChange: m_DeltaLinear += force; break;
            }
            m_Sleeping = false;
        }
        public void AddForce(float x, float y, float z) => AddForce(new Vector3(x, y, z), ForceMode.Force);
        public void AddForce(float x, float y, float z, ForceMode mode) => AddForce(new Vector3(x, y, z), mode);
        public void AddRelativeForce(Vector3 force) => AddForce(transform.TransformDirection(force), ForceMode.Force);
        public void AddRelativeForce(Vector3 force, ForceMode mode) => AddForce(transform.TransformDirection(force), mode);
        public void AddRelativeForce(float x, float y, float z) => AddRelativeForce(new Vector3(x, y, z), ForceMode.Force);
        public void AddRelativeForce(float x, float y, float z, ForceMode mode) => AddRelativeForce(new Vector3(x, y, z), mode);

        public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: m_AccAngular += ApplyInverseInertia(torque); break;
                case ForceMode.Acceleration: m_AccAngular += torque; break;
                case ForceMode.Impulse: m_DeltaAngular += ApplyInverseInertia(torque); break;
                case ForceMode.VelocityChange: m_DeltaAngular += torque; break;
            }
            m_Sleeping = false;
        }
        public void AddTorque(float x, float y, float z) => AddTorque(new Vector3(x, y, z), ForceMode.Force);
        public void AddTorque(float x, float y, float z, ForceMode mode) => AddTorque(new Vector3(x, y, z), mode);
        public void AddRelativeTorque(Vector3 torque) => AddTorque(transform.TransformDirection(torque), ForceMode.Force);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) => AddTorque(transform.TransformDirection(torque), mode);
        public void AddRelativeTorque(float x, float y, float z) => AddRelativeTorque(new Vector3(x, y, z), ForceMode.Force);
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode) => AddRelativeTorque(new Vector3(x, y, z), mode);

        public void AddForceAtPosition(Vector3 force, Vector3 position) => AddForceAtPosition(force, position, ForceMode.Force);
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) =>
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier) =>
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 com = worldCenterOfMass;
            Vector3 origin = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 d = com - origin;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            Vector3 dir = dist > 1e-6f ? d / dist : Vector3.up;
            AddForce(dir * explosionForce * scale, mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => m_Velocity + Vector3.Cross(m_AngularVelocity, worldPoint - worldCenterOfMass);
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => GetPointVelocity(transform.TransformPoint(relativePoint));
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            bool any = false;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (c.attachedRigidbody != this || !c.IsLive || !c.GetWorldAabb(out Vector3 a, out Vector3 b)) continue;
                if (!any) { min = a; max = b; any = true; } else { min = Vector3.Min(min, a); max = Vector3.Max(max, b); }
            }
            return any ? Vector3.Max(min, Vector3.Min(max, position)) : position;
        }

        internal bool IsLive
        {
            get
            {
                if (this == null || isAsset) return false;
                GameObject go = gameObject;
                return go != null && !go.isAsset && go.activeInHierarchy;
            }
        }

        // Mass properties from the attached non-trigger colliders: centre and box inertia of their union bounds.
        void UpdateMassProperties()
        {
            // Unity's PhysX builds the centre of mass and inertia from each collider's actual
            // shape and volume; here the union bounds are treated as one solid box, so spheres,
            // capsules or several separate colliders give different values.
            if ((m_CustomCenterOfMass && m_CustomInertia) || m_MassPropsStep == Physics.stepCount || gameObject == null) return;
            m_MassPropsStep = Physics.stepCount;
            Vector3 pos = transform.position;
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            bool any = false;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (c.isTrigger || !c.IsLive || c.attachedRigidbody != this || !c.GetFrameAabb(pos, inv, out Vector3 lo, out Vector3 hi)) continue;
                if (!any) { min = lo; max = hi; any = true; } else { min = Vector3.Min(min, lo); max = Vector3.Max(max, hi); }
            }
            if (!m_CustomCenterOfMass) m_CenterOfMass = any ? (min + max) * 0.5f : Vector3.zero;
            if (!m_CustomInertia)
            {
                Vector3 s = max - min;
                m_InertiaTensor = any
                    ? new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (m_Mass / 12f)
                    : Vector3.one;
                m_InertiaTensor = Vector3.Max(m_InertiaTensor, Vector3.one * 1e-4f * m_Mass);
            }
        }

        Vector3 ApplyInverseInertia(Vector3 torque)
        {
            Vector3 I = inertiaTensor;
            Quaternion r = transform.rotation * m_InertiaRotation;
            Vector3 l = Quaternion.Inverse(r) * torque;
            l = new Vector3(I.x > 0f ? l.x / I.x : 0f, I.y > 0f ? l.y / I.y : 0f, I.z > 0f ? l.z / I.z : 0f);
            return r * l;
        }

        internal Vector3 FreezeLinear(Vector3 v)
        {
            RigidbodyConstraints c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            return v;
        }
        Vector3 FreezeAngular(Vector3 w)
        {
            RigidbodyConstraints c = constraints;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            return w;
        }
        internal bool IsDynamic => !isKinematic;
        internal void SetVelocityInternal(Vector3 v) { m_Velocity = FreezeLinear(v); }

        // One simulation step: forces, gravity, drag (PhysX style v *= 1/(1+drag*dt)), constraints, then the pose.
        internal void Integrate(float dt)
        {
            Transform tr = transform;
            if (m_HasMovePosition) { tr.position = m_MovePosition; m_HasMovePosition = false; }
            if (m_HasMoveRotation) { tr.rotation = m_MoveRotation; m_HasMoveRotation = false; }
            if (isKinematic || m_Sleeping)
            {
                m_AccLinear = m_DeltaLinear = m_AccAngular = m_DeltaAngular = Vector3.zero;
                return;
            }
            Vector3 v = m_Velocity + m_DeltaLinear + m_AccLinear * dt;
            if (useGravity) v += Physics.gravity * dt;
            Vector3 w = m_AngularVelocity + m_DeltaAngular + m_AccAngular * dt;
            m_AccLinear = m_DeltaLinear = m_AccAngular = m_DeltaAngular = Vector3.zero;
            v *= 1f / (1f + m_Drag * dt);
            w *= 1f / (1f + m_AngularDrag * dt);
            v = FreezeLinear(v);
            w = FreezeAngular(w);
            float wm = w.magnitude;
            if (wm > m_MaxAngularVelocity) { w *= m_MaxAngularVelocity / wm; wm = m_MaxAngularVelocity; }
            m_Velocity = v;
            m_AngularVelocity = w;
            if (v == Vector3.zero && wm == 0f) return;

            Vector3 pos = tr.position;
            Quaternion rot = tr.rotation;
            Vector3 com = centerOfMass;
            Vector3 worldCom = pos + rot * com + v * dt;
            Quaternion newRot = rot;
            if (wm > 0f)
            {
                newRot = Quaternion.AngleAxis(wm * dt * Mathf.Rad2Deg, w / wm) * rot;
                float qm = Mathf.Sqrt(newRot.x * newRot.x + newRot.y * newRot.y + newRot.z * newRot.z + newRot.w * newRot.w);
                if (qm > 1e-12f) newRot = new Quaternion(newRot.x / qm, newRot.y / qm, newRot.z / qm, newRot.w / qm);
            }
            tr.SetPositionAndRotation(worldCom - newRot * com, newRot);
        }
    }
}
