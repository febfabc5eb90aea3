// Stand-in for Unity's physics: colliders by their world bounds (terrains by their height), ray and
// sphere casts against them, rigidbodies that move by their velocity and stop on the surface below,
// and trigger enter/exit messages by overlap. No gravity and no collision response: the physics
// engine itself is not rebuilt.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1 }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool isTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>
        /// These bounds are computed even for a disabled collider or one on an inactive object,
        /// where Unity gives empty bounds.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                WorldBounds(out Bounds b);
                return b;
            }
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal bool Live { get { return m_Enabled && !destroyed && gameObject.activeInHierarchy; } }

        /// <summary>The shape's box in its own space; false when it has none (an empty mesh).</summary>
        internal virtual bool LocalBounds(out Bounds b)
        {
            b = new Bounds();
            return false;
        }

        internal virtual bool WorldBounds(out Bounds world)
        {
            world = new Bounds();
            if (!LocalBounds(out Bounds local)) return false;
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 min = local.min, max = local.max;
            bool first = true;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                Vector3 p = m.MultiplyPoint3x4(corner);
                if (first) { world = new Bounds(p, Vector3.zero); first = false; }
                else world.Encapsulate(p);
            }
            return true;
        }

        /// <summary>A cast of a sphere (radius 0 for a ray) against the box, entering from outside.</summary>
        internal virtual bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            if (!WorldBounds(out Bounds b)) return false;
            Vector3 min = b.min - Vector3.one * radius;
            Vector3 max = b.max + Vector3.one * radius;
            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
            int enterAxis = -1;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = direction[axis];
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < min[axis] || o > max[axis]) return false;
                    continue;
                }
                float t1 = (min[axis] - o) / d, t2 = (max[axis] - o) / d;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tEnter) { tEnter = t1; enterAxis = axis; }
                if (t2 < tExit) tExit = t2;
            }
            if (enterAxis < 0 || tEnter > tExit || tEnter < 0f || tEnter > maxDistance) return false;
            Vector3 normal = Vector3.zero;
            normal[enterAxis] = direction[enterAxis] > 0 ? -1f : 1f;
            hit = new RaycastHit { distance = tEnter, normal = normal, point = origin + direction * tEnter - normal * radius, collider = this };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool LocalBounds(out Bounds b)
        {
            b = new Bounds(center, size);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override bool LocalBounds(out Bounds b)
        {
            // Under non-uniform scale the box is stretched per axis, whereas Unity's sphere takes
            // the largest axis of scale for its radius.
            b = new Bounds(center, Vector3.one * radius * 2f);
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        internal override bool LocalBounds(out Bounds b)
        {
            b = new Bounds(center, new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f));
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override bool LocalBounds(out Bounds b)
        {
            b = new Bounds();
            if (sharedMesh == null || sharedMesh.vertexCount == 0) return false;
            b = sharedMesh.bounds;
            return true;
        }
    }

    public class TerrainCollider : Collider
    {
        public TerrainData terrainData;

        internal override bool LocalBounds(out Bounds b)
        {
            b = new Bounds();
            if (terrainData == null) return false;
            b.SetMinMax(Vector3.zero, terrainData.size);
            return true;
        }

        /// <summary>Steps along the path until it passes below the terrain's height, then refines.</summary>
        internal override bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            if (terrainData == null) return false;
            Vector3 corner = transform.position;
            if (Above(origin, corner, radius) <= 0f) return false;
            float step = Math.Max(0.05f, Math.Min(terrainData.size.x / Math.Max(1, terrainData.heightmapResolution - 1) * 0.5f, maxDistance));
            float previous = 0f;
            for (float t = step; ; t += step)
            {
                if (t > maxDistance) t = maxDistance;
                float above = Above(origin + direction * t, corner, radius);
                if (above <= 0f)
                {
                    float lo = previous, hi = t;
                    for (int i = 0; i < 20; i++)
                    {
                        float mid = (lo + hi) * 0.5f;
                        if (Above(origin + direction * mid, corner, radius) > 0f) lo = mid; else hi = mid;
                    }
                    Vector3 p = origin + direction * hi;
                    Vector3 normal = terrainData.Normal(p.x - corner.x, p.z - corner.z);
                    hit = new RaycastHit { distance = hi, normal = normal, point = p - normal * radius, collider = this };
                    return true;
                }
                if (t >= maxDistance) return false;
                previous = t;
            }
        }

        /// <summary>Height of p above the surface (less the radius); +infinity off the terrain.</summary>
        float Above(Vector3 p, Vector3 corner, float radius)
        {
            float x = p.x - corner.x, z = p.z - corner.z;
            if (x < 0f || z < 0f || x > terrainData.size.x || z > terrainData.size.z) return float.PositiveInfinity;
            return p.y - (corner.y + terrainData.GetInterpolatedHeightAt(x, z)) - radius;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public float mass = 1f;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            // Velocity changes at once here. Unity applies the force in the next physics step, so
            // in Unity velocity read right after the call is still unchanged.
            velocity += mode == ForceMode.Impulse ? force / mass : force / mass * Time.deltaTime;
        }

        /// <summary>
        /// This sets the transform at once, while Unity moves the body during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
        /// <summary>
        /// This is true only at exactly zero velocity, while Unity lets a body sleep once its
        /// energy falls below a threshold.
        /// </summary>
        public bool IsSleeping() { return velocity.sqrMagnitude == 0f; }
    }

    public static class Physics
    {
        static readonly bool[,] ignoredLayers = new bool[32, 32];
        static readonly HashSet<(Collider trigger, Collider body)> overlaps = new HashSet<(Collider, Collider)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignoredLayers[layer1, layer2] = ignore;
            ignoredLayers[layer2, layer1] = ignore;
        }

        /// <summary>
        /// The distance and mask have no defaults here. Unity's overloads default the distance to
        /// infinity and the mask to the default raycast layers.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, 0f, maxDistance, layerMask, null, out RaycastHit hit);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, 0f, maxDistance, layerMask, null, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, null, out hitInfo);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, radius, maxDistance, layerMask, null, out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, null, out RaycastHit hit);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, null, out hitInfo);
        }

        /// <summary>The nearest enabled non-trigger collider in the mask, skipping the body's own.</summary>
        static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, Rigidbody self, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            direction = direction.normalized;
            if (direction == Vector3.zero) return false;
            bool found = false;
            foreach (Collider c in Engine.colliders)
            {
                // Triggers are always skipped here, while Unity's casts hit triggers by default
                // because Physics.queriesHitTriggers starts out true.
                if (c.isTrigger || !c.Live || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (self != null && c.attachedRigidbody == self) continue;
                if (c.Cast(origin, direction, radius, maxDistance, out RaycastHit hit) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>One fixed step: bodies move, then trigger overlaps are compared with the last step's.</summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Engine.rigidbodies.ToArray())
            {
                if (rb.isKinematic || rb.destroyed || !rb.gameObject.activeInHierarchy || rb.velocity.sqrMagnitude == 0f) continue;
                Vector3 move = rb.velocity * dt;
                if (move.y <= 0f && BodyBounds(rb, out Bounds b))
                {
                    // Straight down from the body's centre to where its bottom would be.
                    Vector3 from = new Vector3(rb.position.x + move.x, b.center.y, rb.position.z + move.z);
                    float reach = b.center.y - b.min.y - move.y;
                    if (Cast(from, Vector3.down, 0f, reach, CollidingMask(rb.gameObject.layer), rb, out RaycastHit ground))
                    {
                        move.y = ground.point.y - b.min.y;
                        if (rb.velocity.y < 0f) rb.velocity = new Vector3(rb.velocity.x, 0f, rb.velocity.z);
                    }
                }
                rb.position += move;
            }
            UpdateTriggers();
        }

        static int CollidingMask(int layer)
        {
            int mask = 0;
            for (int i = 0; i < 32; i++)
                if (!ignoredLayers[layer, i]) mask |= 1 << i;
            return mask;
        }

        static bool BodyBounds(Rigidbody rb, out Bounds bounds)
        {
            bounds = new Bounds();
            bool any = false;
            foreach (Collider c in Engine.colliders)
            {
                if (c.isTrigger || !c.Live || c.attachedRigidbody != rb || !c.WorldBounds(out Bounds b)) continue;
                if (!any) bounds = b;
                else { bounds.Encapsulate(b.min); bounds.Encapsulate(b.max); }
                any = true;
            }
            return any;
        }

        static void UpdateTriggers()
        {
            // Each trigger's box and body are found once a step, not once for every moving body.
            List<(Collider collider, Bounds box, Rigidbody rb)> triggers = new List<(Collider, Bounds, Rigidbody)>();
            List<Collider> bodies = new List<Collider>();
            foreach (Collider c in Engine.colliders)
            {
                if (!c.Live) continue;
                if (c.isTrigger)
                {
                    if (c.WorldBounds(out Bounds box)) triggers.Add((c, box, c.attachedRigidbody));
                }
                else
                {
                    Rigidbody rb = c.attachedRigidbody;
                    // Only colliders on a non-kinematic rigidbody count as bodies here. Unity also
                    // sends trigger messages when a kinematic body's collider meets a trigger.
                    if (rb != null && !rb.isKinematic) bodies.Add(c);
                }
            }
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            foreach (Collider body in bodies)
            {
                if (!body.WorldBounds(out Bounds bb)) continue;
                Rigidbody rb = body.attachedRigidbody;
                foreach ((Collider collider, Bounds box, Rigidbody rb) trigger in triggers)
                {
                    if (ignoredLayers[body.gameObject.layer, trigger.collider.gameObject.layer] || trigger.rb == rb) continue;
                    if (trigger.box.Intersects(bb)) now.Add((trigger.collider, body));
                }
            }
            foreach ((Collider trigger, Collider body) pair in new List<(Collider, Collider)>(overlaps))
            {
                if (now.Contains(pair)) continue;
                overlaps.Remove(pair);
                // A collider that was switched off or destroyed leaves without a message.
                if (pair.trigger.Live && pair.body.Live) Send(pair.trigger, pair.body, false);
            }
            foreach ((Collider trigger, Collider body) pair in now)
            {
                if (overlaps.Add(pair)) Send(pair.trigger, pair.body, true);
            }
        }

        /// <summary>Both objects hear of it, disabled scripts too, as in Unity.</summary>
        static void Send(Collider trigger, Collider body, bool enter)
        {
            Deliver(trigger.gameObject, body, enter);
            Deliver(body.attachedRigidbody.gameObject, trigger, enter);
        }

        static void Deliver(GameObject go, Collider other, bool enter)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour b) || b.destroyed) continue;
                Action<Collider> message = enter ? b.messages.triggerEnter : b.messages.triggerExit;
                if (message != null) Engine.Call(() => message(other));
            }
        }

        internal static void Forget(Collider c)
        {
            overlaps.RemoveWhere(p => p.trigger == (object)c || p.body == (object)c);
        }

        internal static void Reset()
        {
            overlaps.Clear();
            Array.Clear(ignoredLayers, 0, ignoredLayers.Length);
        }
    }
}
