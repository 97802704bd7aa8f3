// Stand-in for the Unity engine (UnityEngine): plain math, objects with components, box colliders
// that raycasts hit, and a frame loop. There is no physics solver and no renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static readonly Vector3 zero = new Vector3(0f, 0f, 0f), up = new Vector3(0f, 1f, 0f), down = up * -1f;
        public float this[int i] { get { return i == 0 ? x : i == 1 ? y : z; } }
        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public float magnitude { get { return MathF.Sqrt(sqrMagnitude); } }
        public Vector3 normalized { get { return magnitude > 1e-5f ? this / magnitude : zero; } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * Mathf.Clamp(t, 0f, 1f); }

        public static Vector3 ClampMagnitude(Vector3 v, float max) {
            return v.sqrMagnitude > max * max ? v.normalized * max : v;
        }

        public override string ToString() { return $"({x:F2}, {y:F2}, {z:F2})"; }
    }

    public struct Quaternion {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static readonly Quaternion identity = new Quaternion(0f, 0f, 0f, 1f);

        private static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

        public static float Angle(Quaternion a, Quaternion b) {
            return MathF.Acos(Mathf.Min(Mathf.Abs(Dot(a, b)), 1f)) * 2f * 180f / MathF.PI;
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
            t = Mathf.Clamp(t, 0f, 1f);
            float dot = Dot(a, b), sign = dot < 0f ? -1f : 1f;
            float angle = MathF.Acos(Mathf.Min(dot * sign, 1f)), sin = MathF.Sin(angle);
            // Nearly equal rotations blend linearly, where the sine would divide by almost zero.
            float wa = sin < 1e-4f ? 1f - t : MathF.Sin((1f - t) * angle) / sin;
            float wb = (sin < 1e-4f ? t : MathF.Sin(t * angle) / sin) * sign;
            return new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
        }
    }

    public static class Mathf {
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Exp(float f) { return MathF.Exp(f); }
        public static float Clamp(float f, float min, float max) { return Math.Clamp(f, min, max); }
    }

    public struct Bounds {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 min { get { return center - size * 0.5f; } }
        public Vector3 max { get { return center + size * 0.5f; } }
    }

    public enum CollisionDetectionMode { ContinuousSpeculative }
    public enum RigidbodyInterpolation { Interpolate }
    public enum ForceMode { VelocityChange }
    public enum QueryTriggerInteraction { Ignore }

    public class Object {
        internal bool destroyed;

        private static bool Gone(Object o) { return (object)o == null || o.destroyed; }

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b) { return Gone(a) ? Gone(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object other && this == other; }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Destroys at once, OnDestroy included. Unity instead delays the destruction until after
        /// the current frame's update loop.
        /// </summary>
        public static void Destroy(GameObject obj) {
            if (obj != null) obj.Remove();
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) {
            return GameObject.live.Where(o => includeInactive || o.activeInHierarchy)
                                  .SelectMany(o => o.components.OfType<T>()).ToArray();
        }
    }

    public class Component : Object {
        private bool awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }

        public T GetComponentInParent<T>() {
            for (var t = transform; t != null; t = t.parent) {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal void Awaken() {
            if (!awake) { awake = true; Message("Awake"); }
        }

        // The engine calls its messages (Awake, FixedUpdate, ...) by name, private or not.
        internal void Message(string method, params object[] args) {
            var call = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (call != null) call.Invoke(this, call.GetParameters().Length == 0 ? null : args);
        }
    }

    public class MonoBehaviour : Component { }

    public sealed class GameObject : Object {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public string name;
        public int layer;

        public GameObject(string name) {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            live.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        // Awake runs on adding to an active object, else when the object first becomes active.
        public T AddComponent<T>() where T : Component, new() {
            var component = new T { gameObject = this };
            components.Add(component);
            if (activeInHierarchy) component.Awaken();
            return component;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        /// <summary>
        /// Searches inactive children too. Unity's GetComponentsInChildren&lt;T&gt;() skips
        /// inactive objects by default.
        /// </summary>
        public T[] GetComponentsInChildren<T>() { return Tree().SelectMany(o => o.components.OfType<T>()).ToArray(); }

        /// <summary>
        /// Activation sends only Awake, never OnEnable. Unity calls OnEnable on each enabled
        /// component that becomes active.
        /// </summary>
        public void SetActive(bool value) {
            if (activeSelf == value) return;
            activeSelf = value;
            foreach (var o in Tree().ToArray()) {
                foreach (var c in o.components.ToArray()) {
                    if (value && o.activeInHierarchy) c.Awaken();
                    else if (!value && (o == this || o.activeSelf)) c.Message("OnDisable");
                }
            }
        }

        /// <summary>
        /// A missing receiver is ignored here. Unity's default logs an error when no component has
        /// the method.
        /// </summary>
        public void SendMessage(string method, object value) {
            foreach (var c in components.ToArray()) c.Message(method, value);
        }

        private IEnumerable<GameObject> Tree() {
            return new[] { this }.Concat(transform.children.SelectMany(t => t.gameObject.Tree()));
        }

        internal void Remove() {
            transform.SetParent(null);
            foreach (var o in Tree().ToArray()) {
                foreach (var c in o.components.ToArray()) { c.Message("OnDestroy"); c.destroyed = true; }
                o.destroyed = true;
                live.Remove(o);
            }
        }
    }

    public sealed class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 worldPosition;

        public Transform parent { get; private set; }
        /// <summary>
        /// Setting rotation neither turns nor moves children here. In Unity, children rotate with
        /// their parent.
        /// </summary>
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public int childCount { get { return children.Count; } }

        // Positions are kept in world space; moving a transform drags its children along.
        public Vector3 position {
            get { return worldPosition; }
            set {
                var delta = value - worldPosition;
                worldPosition = value;
                foreach (var child in children) child.position += delta;
            }
        }

        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform next) {
            if (parent != null) parent.children.Remove(this);
            parent = next;
            if (next != null) next.children.Add(this);
        }

        public bool IsChildOf(Transform other) {
            for (var t = this; t != null; t = t.parent) if (t == other) return true;
            return false;
        }
    }

    public sealed class Rigidbody : Component {
        public bool isKinematic, useGravity, detectCollisions;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyInterpolation interpolation;
        public float maxAngularVelocity;
        public Vector3 linearVelocity;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        // Parts are uniform, so the center of mass is the body's origin.
        public Vector3 worldCenterOfMass { get { return position; } }

        // Nothing sleeps here, so there is nothing to wake.
        public void WakeUp() { }

        public void AddForce(Vector3 force, ForceMode mode) {
            if (!isKinematic) linearVelocity += force;
        }

        // Without a solver there is no spin.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) { AddForce(force, mode); }
    }

    public abstract class Collider : Component {
        public bool enabled = true, isTrigger;

        public abstract Bounds bounds { get; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        public Vector3 ClosestPoint(Vector3 p) {
            var b = bounds;
            return new Vector3(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y),
                               Mathf.Clamp(p.z, b.min.z, b.max.z));
        }
    }

    // An axis-aligned box around its object's position; rotation is ignored.
    public sealed class BoxCollider : Collider {
        public Vector3 size = new Vector3(1f, 1f, 1f);

        public override Bounds bounds { get { return new Bounds(transform.position, size); } }
    }

    public struct RaycastHit {
        public Collider collider;
        public Vector3 point, normal;
        public float distance;
    }

    public static class LayerMask {
        private static readonly string[] Names = { "Default", "terrain", "static_solid", "piece" };

        public static int NameToLayer(string name) { return Array.IndexOf(Names, name); }

        public static int GetMask(params string[] names) {
            return names.Where(n => NameToLayer(n) >= 0).Aggregate(0, (mask, n) => mask | 1 << NameToLayer(n));
        }
    }

    public static class Physics {
        // Transforms and colliders are never out of step here.
        public static void SyncTransforms() { }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance,
                                          int layerMask, QueryTriggerInteraction query) {
            var hits = RaycastAll(origin, direction, maxDistance, layerMask, query);
            int count = Math.Min(hits.Length, results.Length);
            Array.Copy(hits, results, count);
            return count;
        }

        // Hits come in the order the objects were made; the engine promises no order either.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance,
                                              int layerMask, QueryTriggerInteraction query) {
            var hits = new List<RaycastHit>();
            foreach (var box in Object.FindObjectsOfType<BoxCollider>()) {
                if (box.enabled && !box.isTrigger && (layerMask & 1 << box.gameObject.layer) != 0 &&
                    Hit(box, origin, direction, maxDistance, out var hit)) hits.Add(hit);
            }
            return hits.ToArray();
        }

        // The slab test: the ray enters the box once it has crossed the near plane on all three axes.
        private static bool Hit(BoxCollider box, Vector3 o, Vector3 d, float maxDistance, out RaycastHit hit) {
            hit = default;
            var b = box.bounds;
            float near = 0f, far = maxDistance;
            int face = -1;
            for (int i = 0; i < 3; i++) {
                if (Mathf.Abs(d[i]) < 1e-6f) {
                    if (o[i] < b.min[i] || o[i] > b.max[i]) return false;
                    continue;
                }
                float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; face = i; }
                far = Mathf.Min(far, t2);
                if (near > far) return false;
            }
            // A ray that starts inside a box does not hit it, as in the engine.
            if (face < 0) return false;
            float s = d[face] > 0f ? -1f : 1f;
            hit = new RaycastHit {
                collider = box, point = o + d * near, distance = near,
                normal = new Vector3(face == 0 ? s : 0f, face == 1 ? s : 0f, face == 2 ? s : 0f)
            };
            return true;
        }
    }

    public struct ContactPoint {
        public Vector3 point;
    }

    // One contact with another collider, as the engine reports it to OnCollisionEnter and OnCollisionStay.
    public sealed class Collision {
        private readonly ContactPoint contact;

        public Collision(Collider collider, Vector3 point, Vector3 relativeVelocity) {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            contact = new ContactPoint { point = point };
        }

        public Collider collider { get; }
        public Vector3 relativeVelocity { get; }
        /// <summary>
        /// Always one contact here, and GetContact ignores its index. In Unity, the count and the
        /// contacts come from the physics step.
        /// </summary>
        public int contactCount { get { return 1; } }

        public ContactPoint GetContact(int index) { return contact; }
    }

    public static class Time {
        // One frame is one fixed step of 0.02 seconds, the engine's default.
        public static float fixedDeltaTime = 0.02f;
        /// <summary>
        /// Equals the fixed step here. In Unity it is the real time of the last frame.
        /// </summary>
        public static float unscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float unscaledTime { get; private set; }

        // Stand-in only: the engine's loop for one frame.
        public static void Frame() {
            unscaledTime += fixedDeltaTime;
            Send("FixedUpdate");
            foreach (var body in Object.FindObjectsOfType<Rigidbody>()) {
                if (!body.isKinematic) body.position += body.linearVelocity * fixedDeltaTime;
            }
            Send("LateUpdate");
        }

        private static void Send(string method) {
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>()) {
                if (behaviour.gameObject.activeInHierarchy) behaviour.Message(method);
            }
        }
    }
}
