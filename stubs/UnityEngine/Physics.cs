// Stand-in for the engine's physics (UnityEngine): rigid bodies, colliders, wheel colliders and ray casts.
// Plain physics, one step a frame after FixedUpdate: no gravity and no contacts between bodies. A body
// moves by its forces, drag and velocity; its wheels push, brake, grip and steer it over the boxes under
// them; trigger boxes report the body colliders that enter them; rays hit the boxes of solid colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        const float k_angularDrag = 0.05f;
        public float mass = 1f;
        public float drag;
        public bool isKinematic;
        public bool freezeRotation;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public Vector3 centerOfMass;
        // Accelerations gathered from the forces until the next step.
        Vector3 m_acceleration, m_angularAcceleration;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            Vector3 change = mode == ForceMode.Force || mode == ForceMode.Impulse ? force / mass : force;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) m_acceleration += change;
            else velocity += change;
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForceAtPosition(force, position, ForceMode.Force); }
        // The force also turns the body about its centre of mass (inertia of the mass at one metre).
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            Vector3 turn = Vector3.Cross(position - worldCenterOfMass, force);
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) turn = turn / mass;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) m_angularAcceleration += turn;
            else angularVelocity += turn;
        }

        internal void Step(float dt)
        {
            if (isKinematic)
            {
                m_acceleration = m_angularAcceleration = Vector3.zero;
                return;
            }
            velocity += m_acceleration * dt;
            angularVelocity += m_angularAcceleration * dt;
            m_acceleration = m_angularAcceleration = Vector3.zero;
            WheelCollider.Drive(this, dt);
            velocity = velocity * Mathf.Clamp01(1f - drag * dt);
            angularVelocity = angularVelocity * Mathf.Clamp01(1f - k_angularDrag * dt);
            if (freezeRotation) angularVelocity = Vector3.zero;
            transform.position += velocity * dt;
            if (angularVelocity.sqrMagnitude > 0)
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;

        // The collider's box in its own space; a collider without one (a wheel) is not hit.
        internal virtual bool Box(out Vector3 center, out Vector3 size)
        {
            center = size = Vector3.zero;
            return false;
        }

        // The body that moves this collider: the nearest rigidbody up the hierarchy.
        internal Rigidbody Body()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.rigidbody) return t.rigidbody;
            return null;
        }

        // The corners of the box in world space, bounded by an axis-aligned box.
        internal bool Bounds(out Vector3 min, out Vector3 max)
        {
            min = max = Vector3.zero;
            Vector3 c, s;
            if (!Box(out c, out s)) return false;
            bool first = true;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = transform.TransformPoint(c + Vector3.Scale(s * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
                min = first ? p : new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = first ? p : new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                first = false;
            }
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        internal override bool Box(out Vector3 center, out Vector3 size)
        {
            center = this.center;
            size = this.size;
            return true;
        }
    }

    // Only the stiffness is read: the grip of a wheel is the stiffness times the engine's default
    // extremum force of its friction curve.
    public struct WheelFrictionCurve
    {
        public float stiffness;
    }

    public struct WheelHit
    {
        public Collider collider;
    }

    // A wheel on a child of a body. On the ground its motor torque pushes the body along the wheel up to
    // the forward grip, and the sideways grip takes out the slide up to its force; a brake torque above
    // zero locks the wheel, which holds the body where it is; the steer angle turns the body around the
    // wheels that do not steer.
    public class WheelCollider : Collider
    {
        const float k_frictionForce = 20000f;
        const float k_suspension = 0.1f;
        public float radius = 0.5f;
        public float motorTorque;
        public float brakeTorque;
        public float steerAngle;
        public float rpm;
        public bool isGrounded;
        public WheelFrictionCurve forwardFriction = new WheelFrictionCurve { stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { stiffness = 1f };
        Collider m_ground;

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = new WheelHit { collider = m_ground };
            return m_ground != null;
        }

        internal static void Drive(Rigidbody body, float dt)
        {
            var wheels = new List<WheelCollider>();
            Collect(body.transform, wheels);
            if (wheels.Count == 0) return;
            float front = float.MinValue, back = float.MaxValue, steer = 0;
            int steering = 0, grounded = 0;
            foreach (WheelCollider w in wheels)
            {
                float z = body.transform.InverseTransformPoint(w.transform.position).z;
                front = Math.Max(front, z);
                back = Math.Min(back, z);
                if (!w.Ground(body)) continue;
                grounded++;
                w.Grip(body, dt);
                if (w.steerAngle != 0) { steer += w.steerAngle; steering++; }
            }
            if (grounded == 0) return;
            Vector3 up = body.transform.rotation * Vector3.up;
            float speed = Vector3.Dot(body.velocity, body.transform.forward);
            float turn = steering == 0 ? 0 : speed * (float)Math.Tan(steer / steering * Mathf.Deg2Rad) / Math.Max(front - back, 0.5f);
            body.angularVelocity = up * turn;
        }

        static void Collect(Transform t, List<WheelCollider> wheels)
        {
            foreach (Transform child in t.Children())
            {
                if (!child.gameObject.active || child.rigidbody) continue;
                WheelCollider w = child.GetComponent<WheelCollider>();
                if (w) wheels.Add(w);
                Collect(child, wheels);
            }
        }

        bool Ground(Rigidbody body)
        {
            RaycastHit hit;
            Vector3 down = body.transform.rotation * new Vector3(0, -1, 0);
            isGrounded = Physics.Raycast(new Ray(transform.position, down), out hit, radius + k_suspension);
            m_ground = isGrounded ? hit.collider : null;
            rpm = Vector3.Dot(body.velocity, Forward()) / (2f * (float)Math.PI * radius) * 60f;
            return isGrounded;
        }

        Vector3 Forward()
        {
            return transform.rotation * Quaternion.Euler(0, steerAngle, 0) * Vector3.forward;
        }

        void Grip(Rigidbody body, float dt)
        {
            Vector3 up = transform.rotation * Vector3.up;
            if (brakeTorque > 0)
            {
                body.velocity = up * Vector3.Dot(body.velocity, up);
                return;
            }
            Vector3 along = Forward();
            float grip = forwardFriction.stiffness * k_frictionForce / body.mass * dt;
            body.velocity += along * Mathf.Clamp(motorTorque / radius / body.mass * dt, -grip, grip);
            Vector3 side = Vector3.Cross(up, along);
            float slide = Vector3.Dot(body.velocity, side);
            float hold = sidewaysFriction.stiffness * k_frictionForce / body.mass * dt;
            body.velocity -= side * Mathf.Clamp(slide, -hold, hold);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        // Pairs of trigger and body collider that overlapped at the last step.
        static readonly HashSet<KeyValuePair<Collider, Collider>> s_inside = new HashSet<KeyValuePair<Collider, Collider>>();

        // The nearest solid box the ray enters within the distance; a box the ray starts in is not hit.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = new RaycastHit();
            float nearest = distance;
            foreach (Collider c in Colliders())
            {
                Vector3 center, size;
                if (c.isTrigger || !c.Box(out center, out size)) continue;
                Vector3 o = c.transform.InverseTransformPoint(ray.origin) - center;
                Vector3 d = c.transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
                float enter = float.MinValue, exit = float.MaxValue;
                int axis = 0;
                for (int i = 0; i < 3; i++)
                {
                    float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                    float half = (i == 0 ? size.x : i == 1 ? size.y : size.z) * 0.5f;
                    if (Math.Abs(di) < 1e-9f)
                    {
                        if (oi < -half || oi > half) exit = float.MinValue;
                        continue;
                    }
                    float t0 = (-half - oi) / di, t1 = (half - oi) / di;
                    if (t0 > t1) { float t = t0; t0 = t1; t1 = t; }
                    if (t0 > enter) { enter = t0; axis = i; }
                    exit = Math.Min(exit, t1);
                }
                // The local ray's parameter is the world distance, the direction being of unit length.
                if (enter < 0 || enter > exit || enter > nearest) continue;
                nearest = enter;
                Vector3 n = Vector3.zero;
                float sign = (axis == 0 ? d.x : axis == 1 ? d.y : d.z) > 0 ? -1 : 1;
                if (axis == 0) n.x = sign; else if (axis == 1) n.y = sign; else n.z = sign;
                hitInfo.point = ray.origin + ray.direction * enter;
                hitInfo.normal = (c.transform.rotation * n).normalized;
                hitInfo.collider = c;
            }
            return hitInfo.collider != null;
        }

        static List<Collider> Colliders()
        {
            var all = new List<Collider>();
            foreach (GameObject g in GameObject.s_all)
                if (g.m_active)
                    foreach (Component c in g.m_components)
                        if (c is Collider collider && !collider.m_destroyed) all.Add(collider);
            return all;
        }

        // One step: the bodies move, then each trigger box tells of the body colliders new in it.
        internal static void Step(float dt)
        {
            List<Collider> colliders = Colliders();
            List<Collider> triggers = colliders.FindAll(c => c.isTrigger), moving = colliders.FindAll(c => !c.isTrigger && c.Body() != null);
            foreach (GameObject g in GameObject.s_all.ToArray())
            {
                Rigidbody body = g.m_active ? g.rigidbody : null;
                if (body) body.Step(dt);
            }
            var inside = new HashSet<KeyValuePair<Collider, Collider>>();
            foreach (Collider trigger in triggers)
            {
                Vector3 tmin, tmax;
                if (!trigger.Bounds(out tmin, out tmax)) continue;
                foreach (Collider other in moving)
                {
                    Vector3 min, max;
                    if (!other.Bounds(out min, out max)) continue;
                    if (min.x > tmax.x || max.x < tmin.x || min.y > tmax.y || max.y < tmin.y || min.z > tmax.z || max.z < tmin.z) continue;
                    var pair = new KeyValuePair<Collider, Collider>(trigger, other);
                    inside.Add(pair);
                    if (!s_inside.Contains(pair)) trigger.gameObject.Receive("OnTriggerEnter", other);
                }
            }
            s_inside.Clear();
            s_inside.UnionWith(inside);
        }
    }
}
