// A stand-in for the Unity engine, not the real library: only the members that the game, the
// example and the tests call, and a plain frame loop (Engine.Step) in place of the engine's own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type[] Types;
        public RequireComponent(params Type[] types) { Types = types; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float this[int i] => i == 0 ? x : i == 1 ? y : z;
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public void Normalize() => this = normalized;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // Yaw about Y, then pitch about X, so that the rotated Vector3.forward points along forward.
        public static Quaternion LookRotation(Vector3 forward)
        {
            float yaw = MathF.Atan2(forward.x, forward.z) / 2, pitch = -MathF.Asin(forward.y / forward.magnitude) / 2;
            return new Quaternion(MathF.Cos(yaw) * MathF.Sin(pitch), MathF.Sin(yaw) * MathF.Cos(pitch),
                -MathF.Sin(yaw) * MathF.Sin(pitch), MathF.Cos(yaw) * MathF.Cos(pitch));
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color white => new Color(1, 1, 1);
        public override string ToString() => FormattableString.Invariant($"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size / 2; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public bool Contains(Vector3 p) => Below(min, p, true) && Below(p, max, true);
        public bool Intersects(Bounds b) => Below(min, b.max, false) && Below(b.min, max, false);

        // Whether a lies below b on every axis, or on it where edges count.
        private static bool Below(Vector3 a, Vector3 b, bool edges) =>
            Enumerable.Range(0, 3).All(i => a[i] < b[i] || edges && a[i] == b[i]);
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public enum KeyCode { Space }

    public class Object
    {
        public string name;

        /// <summary>An active copy in the scene, with copies of the original's components.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)") { tag = original.tag, layer = original.layer };
            foreach (Component component in original.components.Skip(1))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        public static void Destroy(GameObject obj, float t = 0f) => Engine.Destroys.Add((obj, Time.time + t));
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.Objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<T>()).ToArray();

        // There is only one scene here, and nothing is unloaded.
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.Objects.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in require.Types.Where(t => !components.Any(t.IsInstanceOfType)))
                {
                    AddComponent(needed);
                }
            }
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public void SetActive(bool value) => activeSelf = value;
        public bool CompareTag(string tag) => this.tag == tag;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        // Sounds, particles and animator triggers have no length here: each lasts until the next frame.
        internal virtual void NewFrame() { }
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent { get; private set; }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public Vector3 position
        {
            get => parent == null ? _localPosition : parent.position + _localPosition;
            set => _localPosition = parent == null ? value : value - parent.position;
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
            position = world;
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                bool disabling = _enabled && !value;
                _enabled = value;
                if (disabling && gameObject.activeSelf)
                {
                    Engine.Send(this, "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.Coroutines.RemoveAll(c => c.Owner == this);
    }

    public class WaitForSeconds
    {
        public readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
    }

    /// <summary>A box of the given size around the object's position.</summary>
    public class Collider : Behaviour
    {
        public bool isTrigger;
        public Vector3 size = new Vector3(1, 1, 1);
        public Bounds bounds => new Bounds(transform.position, size);
    }

    public class CharacterController : Collider
    {
        public void Move(Vector3 motion)
        {
            if (enabled)
            {
                transform.position += motion;
            }
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> _parameters = new Dictionary<string, bool>();
        private readonly List<string> _triggers = new List<string>();
        public void SetTrigger(string name) { _parameters[name] = true; _triggers.Add(name); }
        public void SetBool(string name, bool value) => _parameters[name] = value;
        public bool GetBool(string name) => _parameters.TryGetValue(name, out bool value) && value;
        internal override void NewFrame() { _triggers.ForEach(t => _parameters[t] = false); _triggers.Clear(); }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        internal override void NewFrame() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        internal override void NewFrame() => isPlaying = false;
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public class Material
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        public Shader shader;
        public void SetColor(string name, Color color) => _colors[name] = color;
        public Color GetColor(string name) => _colors.TryGetValue(name, out Color color) ? color : Color.white;
    }

    public class Shader
    {
        public string name;
        public static Shader Find(string name) => new Shader { name = name };
    }

    public static class Physics
    {
        /// <summary>The nearest enabled collider whose box the ray enters within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            Vector3 dir = direction.normalized;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                Bounds box = collider.bounds;
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0 || box.Contains(origin))
                {
                    continue;
                }
                float enter = 0, exit = maxDistance;
                for (int i = 0; i < 3; i++)
                {
                    float t1 = (box.min[i] - origin[i]) / dir[i], t2 = (box.max[i] - origin[i]) / dir[i];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter <= exit && (hit.collider == null || enter < hit.distance))
                {
                    hit = new RaycastHit { point = origin + dir * enter, distance = enter, collider = collider };
                }
            }
            return hit.collider != null;
        }
    }

    public static class Input
    {
        private static HashSet<string> _held = new HashSet<string>(), _last = new HashSet<string>();

        /// <summary>The host says which keys and buttons ("w", "space", "fire1") are held from this frame on.</summary>
        public static void Hold(params string[] names) => _held = new HashSet<string>(names.Select(n => n.ToLowerInvariant()));

        internal static void EndFrame() => _last = _held;
        public static bool GetKeyDown(KeyCode key) => _held.Contains(Name(key)) && !_last.Contains(Name(key));
        public static bool GetButton(string name) => _held.Contains(name.ToLowerInvariant());
        public static float GetAxis(string axis) => axis == "Horizontal" ? Axis("d", "a") : Axis("w", "s");
        private static string Name(KeyCode key) => key.ToString().ToLowerInvariant();
        private static float Axis(string plus, string minus) => (_held.Contains(plus) ? 1 : 0) - (_held.Contains(minus) ? 1 : 0);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime => 0.1f;
    }

    public static class Random
    {
        private static System.Random _random = new System.Random();
        public static void InitState(int seed) => _random = new System.Random(seed);
        public static int Range(int min, int max) => _random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>The engine's loop: Step runs one frame of Time.deltaTime.</summary>
    public static class Engine
    {
        internal class Coroutine
        {
            public MonoBehaviour Owner;
            public IEnumerator Routine;
            public float Until;
        }

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<(GameObject Target, float Due)> Destroys = new List<(GameObject, float)>();
        private static readonly HashSet<Behaviour> _started = new HashSet<Behaviour>();
        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        /// <summary>Empties the scene and sets the clock and the input back, for a new scene.</summary>
        public static void Reset()
        {
            Objects.Clear();
            Coroutines.Clear();
            Destroys.Clear();
            _started.Clear();
            _touching.Clear();
            Time.time = 0;
            Input.Hold();
            Input.EndFrame();
        }

        public static void Step()
        {
            Time.time += Time.deltaTime;
            List<Component> components = Object.FindObjectsOfType<Component>().ToList();
            components.ForEach(c => c.NewFrame());
            List<Behaviour> behaviours = components.OfType<Behaviour>().Where(b => b.enabled).ToList();
            behaviours.Where(_started.Add).ToList().ForEach(b => Send(b, "Start"));
            behaviours.ForEach(b => Send(b, "Update"));
            foreach (Coroutine coroutine in Coroutines.Where(Due).ToList())
            {
                if (Coroutines.Contains(coroutine))
                {
                    Resume(coroutine);
                }
            }

            Collider[] colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();
            var touching = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.bounds.Intersects(b.bounds))
                    {
                        touching.Add((a, b));
                    }
                }
            }
            foreach ((Collider a, Collider b) in touching.Except(_touching).ToList())
            {
                SendToObject(a.gameObject, "OnTriggerEnter", b);
                SendToObject(b.gameObject, "OnTriggerEnter", a);
            }
            foreach ((Collider a, Collider b) in _touching.Except(touching).ToList())
            {
                SendToObject(a.gameObject, "OnTriggerExit", b);
                SendToObject(b.gameObject, "OnTriggerExit", a);
            }
            _touching = touching;

            foreach ((GameObject target, float due) in Destroys.Where(d => Time.time + Time.deltaTime / 2 >= d.Due).ToList())
            {
                Destroys.Remove((target, due));
                Coroutines.RemoveAll(c => c.Owner.gameObject == target);
                Objects.RemoveAll(o => o == target || o.transform.parent == target.transform);
            }
            Input.EndFrame();
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { Owner = owner, Routine = routine };
            Coroutines.Add(coroutine);
            Resume(coroutine);
        }

        // Runs the coroutine to its next yield: null waits one frame, WaitForSeconds its game time.
        private static void Resume(Coroutine coroutine)
        {
            if (!coroutine.Routine.MoveNext())
            {
                Coroutines.Remove(coroutine);
                return;
            }
            coroutine.Until = Time.time + (coroutine.Routine.Current is WaitForSeconds wait ? wait.Seconds : Time.deltaTime);
        }

        private static bool Due(Coroutine coroutine) =>
            coroutine.Owner.gameObject.activeSelf && Time.time + Time.deltaTime / 2 >= coroutine.Until;

        private static void SendToObject(GameObject target, string message, Collider other) =>
            target.components.OfType<MonoBehaviour>().ToList().ForEach(b => Send(b, message, other));

        /// <summary>Calls the message by name, private ones included, as the engine does.</summary>
        internal static void Send(Component target, string message, params object[] args) =>
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, args);
    }
}
