// A plain stand-in for the Unity engine, not the engine: the types and members that src/ calls, doing
// their work for real, and the scene with its frame loop (Engine) that the start drives. It draws
// nothing, plays no sound and has no remote clients.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;
        internal virtual bool Dead => destroyed;

        /// <summary>Destroys at once; a GameObject takes its children and leaves the scene.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var child in Engine.objects.Where(o => o.transform.parent == go.transform).ToList())
                    Destroy(child);
                Engine.objects.Remove(go);
            }
            // Unity puts off the destruction until after the current Update loop; this stub
            // destroys at once, so code after the call already sees the object gone.
            obj.destroyed = true;
        }

        static bool Gone(Object obj) => obj is null || obj.Dead;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || Gone(a) && Gone(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => !Gone(obj);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only sets the flag, while Unity's SetActive also calls OnEnable or OnDisable on the
        /// object's scripts.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal override bool Dead => destroyed || gameObject.destroyed;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        internal readonly List<IEnumerator> coroutines = new();

        /// <summary>Runs the routine to its first yield; it then resumes once each frame after Update.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Whatever the routine yields is ignored and it resumes next frame, unlike Unity,
            // which waits as a yielded instruction such as WaitForSeconds says.
            if (routine.MoveNext())
                coroutines.Add(routine);
        }
    }

    /// <summary>A position only, no rotation or scale; children keep their offset to the parent.</summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Transform parent { get; private set; }
        public Vector3 position
        {
            get => parent ? parent.position + localPosition : localPosition;
            set => localPosition = parent ? value - parent.position : value;
        }

        public void SetParent(Transform newParent)
        {
            var world = position;
            parent = newParent;
            position = world;
        }
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new(0, 0);
        public static Vector2 up => new(0, 1);
        public static Vector2 down => new(0, -1);
        public static Vector2 left => new(-1, 0);
        public static Vector2 right => new(1, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
        public void Normalize() => this = normalized;
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public override string ToString() => $"({x}, {y})";
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => default;
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x}, {y}, {z})";

        /// <summary>
        /// Moves current towards target as a critically damped spring that takes about smoothTime to
        /// get there, over one deltaTime; velocity carries the spring's speed from call to call.
        /// </summary>
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 velocity, float smoothTime)
        {
            float omega = 2 / smoothTime, t = Time.deltaTime, decay = MathF.Exp(-omega * t);
            Vector3 offset = current - target, push = (velocity + offset * omega) * t;
            velocity = (velocity - push * omega) * decay;
            return target + (offset + push) * decay;
        }
    }

    public static class Mathf
    {
        public const float Rad2Deg = (float)(180 / Math.PI);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        /// <summary>
        /// A fixed absolute tolerance of 1e-6, unlike Unity, whose tolerance grows with the larger
        /// magnitude of a and b.
        /// </summary>
        public static bool Approximately(float a, float b) => MathF.Abs(a - b) < 1e-6f;
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
    }

    public class Collider2D : Component
    {
        public float radius;
        public bool enabled = true;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
    }

    public static class Physics2D
    {
        /// <summary>Every enabled collider on an active object whose circle meets the given one.</summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
            Engine.Live<Collider2D>().Where(c => c.enabled && Vector2.Distance(c.transform.position, point) <= radius + c.radius).ToArray();
    }

    /// <summary>Keeps what was set, for the start to show; it plays nothing.</summary>
    public class Animator : Component
    {
        public readonly Dictionary<string, object> values = new();
        public void SetBool(string key, bool value) => values[key] = value;
        public void SetFloat(string key, float value) => values[key] = value;
        public void SetInteger(string key, int value) => values[key] = value;
        public void SetTrigger(string key) => values[key] = true;
        public void Play(string stateName, int layer) => values["state"] = stateName;
    }

    public class Material : Object { }

    public class SpriteRenderer : Component
    {
        public Material material;
    }

    public class Camera : Component
    {
        /// <summary>
        /// The first live Camera whatever its tag, unlike Unity, which returns the first enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.Live<Camera>().FirstOrDefault();
    }

    public enum KeyCode { Space, E, W, A, S, D, UpArrow, DownArrow, LeftArrow, RightArrow }

    public static class Input
    {
        /// <summary>The keys held down; the start sets them.</summary>
        public static readonly HashSet<KeyCode> held = new();
        static readonly HashSet<KeyCode> down = new(), heldBefore = new();

        internal static void NextFrame()
        {
            down.Clear();
            down.UnionWith(held.Except(heldBefore));
            heldBefore.Clear();
            heldBefore.UnionWith(held);
        }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// Returns the raw -1, 0 or 1 at once, unlike Unity, whose GetAxis eases towards that value
        /// over several frames.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static float GetAxisRaw(string axisName) => axisName == "Horizontal"
            ? Axis(KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A)
            : Axis(KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S);

        static float Axis(KeyCode plus, KeyCode plusToo, KeyCode minus, KeyCode minusToo) =>
            (held.Contains(plus) || held.Contains(plusToo) ? 1 : 0) - (held.Contains(minus) || held.Contains(minusToo) ? 1 : 0);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 s every frame, unlike Unity, where deltaTime follows the real frame time.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class WaitForEndOfFrame { }

    public class SerializeField : Attribute { }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }

    /// <summary>The one scene of the process and its frame loop, as the engine runs them.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        static int frames;

        /// <summary>Empties the scene and the clock for a new scene.</summary>
        public static void Reset()
        {
            objects.Clear();
            Time.time = frames = 0;
            Input.held.Clear();
            Input.NextFrame();
        }

        /// <summary>
        /// One frame of Time.deltaTime: Start where not yet run, FixedUpdate, the physics step, Update,
        /// then the coroutines; inactive and destroyed objects are skipped.
        /// </summary>
        public static void Frame()
        {
            Time.time = ++frames * Time.deltaTime;
            Input.NextFrame();
            foreach (var behaviour in Live<MonoBehaviour>().Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in Live<MonoBehaviour>())
                Call(behaviour, "FixedUpdate");
            foreach (var body in Live<Rigidbody2D>())
                body.transform.position += (Vector3)(body.velocity * Time.fixedDeltaTime);
            foreach (var behaviour in Live<MonoBehaviour>())
                Call(behaviour, "Update");
            foreach (var behaviour in Live<MonoBehaviour>())
                behaviour.coroutines.RemoveAll(routine => !routine.MoveNext());
        }

        /// <summary>The components of active objects, each checked as it is reached.</summary>
        internal static IEnumerable<T> Live<T>() where T : Component =>
            objects.SelectMany(o => o.components.OfType<T>()).ToList().Where(c => c && c.gameObject.activeInHierarchy);

        static void Call(MonoBehaviour behaviour, string method) =>
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
    }
}
