// Stand-in for the Unity engine (no rendering): colliders as oriented boxes, Physics.Raycast and
// OverlapSphere, OnTriggerEnter for newly overlapping pairs, OnMouseEnter/OnMouseExit, layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Collider, this one has no enabled property. Whether Physics counts it depends
    /// only on the serialized enabledState and on its object being active.
    /// </summary>
    public class Collider : Component
    {
        internal readonly int id = Physics.NextId();

        [field: SerializeField] public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t is not null; t = t.parentTransform)
                foreach (var c in t.gameObject.components)
                    if (c is Rigidbody body && !body.destroyed) return body;
                return null;
            }
        }
        public Bounds bounds => WorldBox().Bounds;

        internal virtual Bounds LocalBox => default;

        internal Box WorldBox() => Box.Of(transform, LocalBox);
    }

    public class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalBox => new Bounds(center, size);
    }

    /// <summary>Collides as the box of the mesh's bounds.</summary>
    public class MeshCollider : Collider
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
        [field: SerializeField] public bool convex { get; set; }

        internal override Bounds LocalBox => sharedMesh ? sharedMesh.bounds : default;
    }

    /// <summary>
    /// This class only holds the flag and gives no mass, velocity or gravity as Unity's does.
    /// Physics uses it only as the body that trigger pairs need.
    /// </summary>
    public class Rigidbody : Component
    {
        [field: SerializeField] public bool isKinematic { get; set; }
    }

    /// <summary>
    /// This holds only the collider, unlike Unity's, which also reports the point, normal and
    /// distance of the hit.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    /// <summary>An oriented box in world space.</summary>
    internal struct Box
    {
        private const float Tolerance = 0.01f;
        public Vector3 Center;
        public Vector3[] Axes;
        public float[] Half;

        /// <summary>A box given in the transform's local space.</summary>
        public static Box Of(Transform t, Bounds local)
        {
            var rotation = t.rotation;
            var half = Vector3.Scale(local.extents, t.lossyScale);
            return new Box
            {
                Center = t.TransformPoint(local.center),
                Axes = new[] { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward },
                Half = new[] { Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z) }
            };
        }

        public Vector3 Extents =>
            new Vector3(Reach(Vector3.right), Reach(Vector3.up), Reach(Vector3.forward));

        public Bounds Bounds => new Bounds(Center, Extents * 2);

        private float Reach(Vector3 axis) =>
            Half[0] * Math.Abs(Vector3.Dot(Axes[0], axis)) + Half[1] * Math.Abs(Vector3.Dot(Axes[1], axis)) +
            Half[2] * Math.Abs(Vector3.Dot(Axes[2], axis));

        /// <summary>Distance along the ray to the box; false if missed or the ray starts inside.</summary>
        public bool Intersect(Ray ray, out float distance)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            var d = ray.origin - Center;
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                float e = Vector3.Dot(Axes[i], d), f = Vector3.Dot(Axes[i], ray.direction);
                if (Math.Abs(f) < 1e-9f)
                {
                    if (Math.Abs(e) > Half[i] + 1e-4f) return false;
                    continue;
                }
                float t1 = (-Half[i] - e) / f, t2 = (Half[i] - e) / f;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far + 1e-4f && near >= 0;
        }

        /// <summary>Separating axis test of two oriented boxes; touching counts as overlapping.</summary>
        public bool Overlaps(Box other)
        {
            var between = other.Center - Center;
            for (int i = 0; i < 3; i++)
                if (Separates(Axes[i], between, other) || Separates(other.Axes[i], between, other)) return false;
            foreach (var a in Axes)
            foreach (var b in other.Axes)
            {
                var cross = Vector3.Cross(a, b);
                if (cross.sqrMagnitude > 1e-10f && Separates(cross.normalized, between, other)) return false;
            }
            return true;
        }

        private bool Separates(Vector3 axis, Vector3 between, Box other) =>
            Math.Abs(Vector3.Dot(between, axis)) > Reach(axis) + other.Reach(axis) + Tolerance;

        public bool Overlaps(Vector3 point, float radius)
        {
            var closest = Center;
            var d = point - Center;
            for (int i = 0; i < 3; i++) closest += Axes[i] * Math.Clamp(Vector3.Dot(d, Axes[i]), -Half[i], Half[i]);
            return (closest - point).sqrMagnitude <= radius * radius;
        }
    }

    public static class Physics
    {
        private static readonly List<Collider> colliders = new List<Collider>();
        private static HashSet<(int, int)> touching = new HashSet<(int, int)>();
        private static Collider hovered;
        private static int lastId;

        internal static int NextId() => ++lastId;
        internal static void Register(Collider c) => colliders.Add(c);

        internal static void Reset()
        {
            colliders.Clear();
            touching.Clear();
            hovered = null;
        }

        private static IEnumerable<Collider> Active()
        {
            colliders.RemoveAll(c => c.destroyed);
            return colliders.Where(c => c.enabledState && c.gameObject.activeInHierarchy).ToList();
        }

        /// <summary>The nearest active collider on a layer in the mask; triggers are hit too.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = maxDistance;
            foreach (var c in Active())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || !c.WorldBox().Intersect(ray, out var distance) || distance > best)
                    continue;
                best = distance;
                hitInfo = new RaycastHit { collider = c };
            }
            return hitInfo.collider;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Active().Where(c => c.WorldBox().Overlaps(position, radius)).ToArray();

        /// <summary>
        /// OnTriggerEnter for pairs that overlap now but did not at the last check, where one side is a
        /// trigger and one has a Rigidbody. Broad phase: boxes sorted by their lowest x.
        /// </summary>
        internal static void UpdateTriggers()
        {
            var items = Active().Select(c => new Item(c)).OrderBy(i => i.Min.x).ToArray();
            var now = new HashSet<(int, int)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < items.Length; i++)
            for (int j = i + 1; j < items.Length && items[j].Min.x <= items[i].Max.x + 0.01f; j++)
            {
                Item a = items[i], b = items[j];
                if (!a.Trigger && !b.Trigger || a.Body is null && b.Body is null || a.Body is not null && ReferenceEquals(a.Body, b.Body)) continue;
                if (!a.Near(b) || !a.Box.Overlaps(b.Box)) continue;
                var key = a.Collider.id < b.Collider.id ? (a.Collider.id, b.Collider.id) : (b.Collider.id, a.Collider.id);
                now.Add(key);
                if (!touching.Contains(key)) entered.Add((a.Collider, b.Collider));
            }
            // Pairs that stop overlapping just drop out of the set. No OnTriggerExit or
            // OnTriggerStay is sent, unlike Unity.
            touching = now;
            foreach (var (a, b) in entered)
            {
                SendTrigger(a, b);
                SendTrigger(b, a);
            }
        }

        private sealed class Item
        {
            public readonly Collider Collider;
            public readonly Rigidbody Body;
            public readonly bool Trigger;
            public readonly Box Box;
            public readonly Vector3 Min, Max;

            public Item(Collider collider)
            {
                Collider = collider;
                Body = collider.attachedRigidbody;
                Trigger = collider.isTrigger;
                Box = collider.WorldBox();
                var extents = Box.Extents;
                Min = Box.Center - extents;
                Max = Box.Center + extents;
            }

            public bool Near(Item o) =>
                Min.y <= o.Max.y + 0.01f && o.Min.y <= Max.y + 0.01f && Min.z <= o.Max.z + 0.01f && o.Min.z <= Max.z + 0.01f;
        }

        private static void SendTrigger(Collider self, Collider other)
        {
            if (!self || !other) return;
            foreach (var go in Receivers(self))
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) Engine.Call(c, Engine.For(c).OnTriggerEnter, other);
        }

        /// <summary>The collider's object, and its Rigidbody's object if that is another one.</summary>
        private static IEnumerable<GameObject> Receivers(Collider c)
        {
            yield return c.gameObject;
            var body = c.attachedRigidbody;
            if (body && body.gameObject != c.gameObject) yield return body.gameObject;
        }

        /// <summary>OnMouseExit/OnMouseEnter when the collider under the pointer (seen from Camera.main) changes.</summary>
        internal static void UpdateMouseOver()
        {
            var camera = Camera.main;
            Collider now = null;
            if (camera && Raycast(camera.ScreenPointToRay(Input.mousePosition), out var hit, Mathf.Infinity, ~(1 << 2)))
                now = hit.collider;
            // Nothing is sent while the same collider stays under the pointer, whereas Unity calls
            // OnMouseOver every frame.
            if (now == hovered) return;
            var old = hovered;
            hovered = now;
            SendMouse(old, false);
            SendMouse(now, true);
        }

        private static void SendMouse(Collider c, bool enter)
        {
            if (!c) return;
            foreach (var go in Receivers(c).ToList())
            foreach (var b in go.components.ToArray())
                if (b is MonoBehaviour && !b.destroyed)
                    Engine.Call(b, enter ? Engine.For(b).OnMouseEnter : Engine.For(b).OnMouseExit);
        }
    }

    public struct LayerMask
    {
        /// <summary>
        /// This is a fixed table, where Unity reads the layer names from the project's settings.
        /// Any name not listed gives -1 here.
        /// </summary>
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5,
            ["ActiveBoardElement"] = 8, ["BuildGrid"] = 9
        };

        public static int NameToLayer(string layerName) => layers.TryGetValue(layerName, out var layer) ? layer : -1;

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | (1 << l));
    }
}
