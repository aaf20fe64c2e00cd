// Stand-in for Unity's Collider, SphereCollider and BoxCollider (engine not available): shapes in world space
// (a sphere, an oriented box, or for a plain Collider a small sphere at its transform) that the Physics
// stand-in's queries test against.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        internal bool Live => enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy;

        internal virtual Vector3 WorldCenter => transform.position;
        internal virtual float WorldRadius => 0.5f;
        internal virtual Vector3 WorldExtents { get { float r = WorldRadius; return new Vector3(r, r, r); } }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Vector3 c = WorldCenter, e = WorldExtents;
            return new Vector3(Mathf.Clamp(position.x, c.x - e.x, c.x + e.x), Mathf.Clamp(position.y, c.y - e.y, c.y + e.y),
                Mathf.Clamp(position.z, c.z - e.z, c.z + e.z));
        }

        internal virtual bool Overlaps(Vector3 p, float r)
        {
            float s = WorldRadius + r;
            return (p - WorldCenter).sqrMagnitude <= s * s;
        }

        // Sweeps a sphere of radius r (0 for a ray) from o along unit dir d; starts inside the shape do not count.
        internal virtual bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            float s = WorldRadius + r;
            Vector3 m = o - WorldCenter;
            float b = Vector3.Dot(m, d), c = m.sqrMagnitude - s * s;
            if (c <= 0f || b > 0f) return false;
            float disc = b * b - c;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            normal = (o + d * t - WorldCenter).normalized;
            return true;
        }

        internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override Vector3 WorldCenter => transform.TransformPoint(center);
        internal override float WorldRadius => radius * MaxAbs(transform.lossyScale);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Vector3 WorldCenter => transform.TransformPoint(center);
        Vector3 Half { get { Vector3 h = Vector3.Scale(size, transform.lossyScale) * 0.5f; return new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z)); } }
        internal override float WorldRadius => Half.magnitude;

        internal override Vector3 WorldExtents
        {
            get
            {
                Quaternion q = transform.rotation;
                Vector3 h = Half, ax = q * Vector3.right * h.x, ay = q * Vector3.up * h.y, az = q * Vector3.forward * h.z;
                return new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                    Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            }
        }

        internal override bool Overlaps(Vector3 p, float r)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - WorldCenter), h = Half;
            Vector3 c = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            return (l - c).sqrMagnitude <= r * r;
        }

        /// <summary>
        /// Sweeps against the box grown by r on every axis, so a sphere passing near an edge or
        /// corner hits earlier than it would in Unity's rounded sphere cast.
        /// </summary>
        internal override bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            Quaternion q = transform.rotation, inv = Quaternion.Inverse(q);
            Vector3 lo = inv * (o - WorldCenter), ld = inv * d, h = Half + new Vector3(r, r, r);
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, di = i == 0 ? ld.x : i == 1 ? ld.y : ld.z, hi = i == 0 ? h.x : i == 1 ? h.y : h.z;
                if (Math.Abs(di) < 1e-8f) { if (oi < -hi || oi > hi) return false; continue; }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f) return false;
            float sign = (axis == 0 ? ld.x : axis == 1 ? ld.y : ld.z) > 0f ? -1f : 1f;
            normal = q * (axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign));
            t = tmin;
            return true;
        }
    }
}
