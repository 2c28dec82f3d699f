// A stand-in for the Unity engine, not the real library: only the members that the game, the
// example and the tests call, and a plain frame loop (Engine.Step) in place of the engine's own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

public class RequireComponent(params Type[] types) : Attribute { public readonly Type[] Types = types; }

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public static Vector3 zero => default;
    public static Vector3 forward => new(0, 0, 1);
    public float this[int i] => i == 0 ? x : i == 1 ? y : z;
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public void Normalize() => this = magnitude > 1e-5f ? this / magnitude : zero;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => a * (1 / d);
    public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
}

public struct Quaternion(float x, float y, float z, float w)
{
    public static Quaternion identity => new(0, 0, 0, 1);

    // Yaw about Y, then pitch about X, so that Vector3.forward is turned to point along forward.
    public static Quaternion LookRotation(Vector3 forward)
    {
        float yaw = MathF.Atan2(forward.x, forward.z) / 2, pitch = -MathF.Asin(forward.y / forward.magnitude) / 2;
        (float sy, float cy, float sp, float cp) = (MathF.Sin(yaw), MathF.Cos(yaw), MathF.Sin(pitch), MathF.Cos(pitch));
        return new(cy * sp, sy * cp, -sy * sp, cy * cp);
    }

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        Vector3 u = new(q.x, q.y, q.z), t = Vector3.Cross(u, v) * 2;
        return v + t * q.w + Vector3.Cross(u, t);
    }

    private readonly float x = x, y = y, z = z, w = w;
}

public record struct Color(float r, float g, float b, float a = 1)
{
    public static Color red => new(1, 0, 0);
    public static Color green => new(0, 1, 0);
    public static Color white => new(1, 1, 1);
}

public struct Bounds(Vector3 center, Vector3 size)
{
    public Vector3 center = center, extents = size / 2;
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;
}

public struct LayerMask
{
    public int value;
    public static implicit operator int(LayerMask mask) => mask.value;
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

    // An active copy in the scene, with copies of the original's components.
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        // Only the object's own components are copied, without its Transform or any children, and
        // the copy is always active. Unity copies the whole hierarchy and keeps the original's
        // active state.
        var copy = new GameObject(original.name + "(Clone)") { tag = original.tag, layer = original.layer };
        copy.components.AddRange(original.components.Skip(1).Select(c => (Component)c.MemberwiseClone()));
        copy.components.ForEach(c => c.gameObject = copy);
        (copy.transform.position, copy.transform.rotation) = (position, rotation);
        return copy;
    }

    public static void Destroy(GameObject obj, float t = 0f) => Engine.Destroys.Add((obj, Time.time + t));
    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    /// <summary>
    /// Only each object's own activeSelf is checked, so objects under an inactive parent are still
    /// found. Unity goes by the active state in the hierarchy.
    /// </summary>
    public static T[] FindObjectsOfType<T>() where T : Object =>
        Engine.Objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<T>()).ToArray();

    // There is one scene only, and nothing is unloaded.
    public static void DontDestroyOnLoad(Object target) { }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    public string tag = "Untagged";
    public int layer;
    public bool activeSelf { get; private set; } = true;
    public Transform transform { get; }

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.Objects.Add(this);
    }

    // Adds the components that the type requires first, as the engine does.
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    private Component AddComponent(Type type)
    {
        type.GetCustomAttribute<RequireComponent>()?.Types.Where(t => !components.Any(t.IsInstanceOfType)).ToList().ForEach(t => AddComponent(t));
        var component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
    /// <summary>
    /// Only the flag changes here: no OnEnable or OnDisable is sent, unlike Unity.
    /// </summary>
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
    private readonly List<Transform> _children = new();
    private Transform _parent;
    private Vector3 _localPosition;
    public Quaternion rotation = Quaternion.identity;
    public int childCount => _children.Count;
    public Transform GetChild(int index) => _children[index];

    public Vector3 position
    {
        // Only the parent's position is applied; its rotation and scale are ignored, unlike Unity.
        get => _parent == null ? _localPosition : _parent.position + _localPosition;
        set => _localPosition = _parent == null ? value : value - _parent.position;
    }

    public Vector3 forward
    {
        get => rotation * Vector3.forward;
        set => rotation = Quaternion.LookRotation(value);
    }

    public void SetParent(Transform parent)
    {
        Vector3 world = position;
        _parent?._children.Remove(this);
        _parent = parent;
        parent?._children.Add(this);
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
            (bool was, _enabled) = (_enabled, value);
            // Disabling sends OnDisable, but enabling never sends OnEnable, which Unity does.
            if (was && !value && gameObject.activeSelf) Engine.Send(this, "OnDisable");
        }
    }
}

public class MonoBehaviour : Behaviour
{
    public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    public void StopAllCoroutines() => Engine.Coroutines.RemoveAll(c => c.Owner == this);
}

public class WaitForSeconds(float seconds) { public readonly float Seconds = seconds; }

public class Camera : Behaviour
{
    /// <summary>
    /// A disabled camera can be returned here, while Unity's Camera.main takes only an enabled one.
    /// </summary>
    public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
}

/// <summary>A box of the given size around the object's position.</summary>
public class Collider : Behaviour
{
    public bool isTrigger;
    /// <summary>
    /// Unity's Collider has no size and cannot be added itself. Here every collider is an
    /// axis-aligned box, and rotation is ignored.
    /// </summary>
    public Vector3 size = new(1, 1, 1);
    public Bounds bounds => new(transform.position, size);
}

public class CharacterController : Collider
{
    /// <summary>
    /// Moves by the full motion straight through any collider, unlike Unity, which stops or slides
    /// at colliders.
    /// </summary>
    public void Move(Vector3 motion) => transform.position += enabled ? motion : Vector3.zero;
}

public class Animator : Behaviour
{
    private readonly Dictionary<string, bool> _parameters = new();
    private readonly List<string> _triggers = new();
    public void SetTrigger(string name) => _triggers.Add(name);
    public void SetBool(string name, bool value) => _parameters[name] = value;
    public bool GetBool(string name) => _triggers.Contains(name) || _parameters.GetValueOrDefault(name);
    internal override void NewFrame() => _triggers.Clear();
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

public class Renderer : Component { public Material material = new(); }

public class Material
{
    private readonly Dictionary<string, Color> _colors = new();
    public Shader shader;
    public void SetColor(string name, Color color) => _colors[name] = color;
    public Color GetColor(string name) => _colors.GetValueOrDefault(name, Color.white);
}

public class Shader
{
    public string name;
    /// <summary>
    /// Never null, unlike Unity, which returns null for an unknown shader name.
    /// </summary>
    public static Shader Find(string name) => new() { name = name };
}

public static class Physics
{
    /// <summary>The nearest enabled collider whose box the ray enters within maxDistance.</summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
    {
        hit = default;
        direction.Normalize();
        foreach (Collider collider in Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask >> c.gameObject.layer & 1) == 1))
        {
            // Slabs: where the ray is between each pair of faces. A ray that starts inside enters at 0.
            float enter = 0, exit = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                float t1 = (collider.bounds.min[i] - origin[i]) / direction[i], t2 = (collider.bounds.max[i] - origin[i]) / direction[i];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            if (enter > 0 && enter <= exit && (hit.collider == null || enter < hit.distance))
            {
                hit = new RaycastHit { point = origin + direction * enter, distance = enter, collider = collider };
            }
        }
        return hit.collider != null;
    }
}

public static class Input
{
    private static HashSet<string> _held = new(), _last = new();

    /// <summary>The host says which keys and buttons ("w", "space", "fire1") are held from this frame on.</summary>
    public static void Hold(params string[] names) => _held = names.Select(n => n.ToLowerInvariant()).ToHashSet();

    internal static void EndFrame() => _last = _held;
    public static bool GetKeyDown(KeyCode key) => _held.Except(_last).Contains(key.ToString().ToLowerInvariant());
    public static bool GetButton(string name) => _held.Contains(name.ToLowerInvariant());
    /// <summary>
    /// Gives -1, 0 or 1 at once, as Unity's GetAxisRaw does, without GetAxis's smoothing.
    /// </summary>
    public static float GetAxis(string axis) => axis == "Horizontal" ? Axis("d", "a") : Axis("w", "s");
    private static float Axis(string plus, string minus) => (_held.Contains(plus) ? 1 : 0) - (_held.Contains(minus) ? 1 : 0);
}

public static class Time
{
    public static float time { get; internal set; }
    /// <summary>
    /// Fixed at 0.1 seconds a frame, unlike Unity, where it varies from frame to frame.
    /// </summary>
    public static float deltaTime => 0.1f;
}

public static class Random
{
    private static System.Random _random = new();
    public static void InitState(int seed) => _random = new(seed);
    public static int Range(int min, int max) => _random.Next(min, max);
}

public static class Debug { public static void Log(object message) => Console.WriteLine(message); }

/// <summary>The engine's loop: Step runs one frame of Time.deltaTime.</summary>
public static class Engine
{
    internal record Coroutine(MonoBehaviour Owner, IEnumerator Routine) { public float Until; }

    internal static readonly List<GameObject> Objects = new();
    internal static readonly List<Coroutine> Coroutines = new();
    internal static readonly List<(GameObject Target, float Due)> Destroys = new();
    private static readonly HashSet<Behaviour> _started = new();
    private static HashSet<(Collider, Collider)> _touching = new();

    /// <summary>Empties the scene and sets the clock and the input back, for a new scene.</summary>
    public static void Reset()
    {
        (Time.time, _touching) = (0, new());
        Objects.Clear(); Coroutines.Clear(); Destroys.Clear(); _started.Clear();
        Input.Hold(); Input.EndFrame();
    }

    public static void Step()
    {
        Time.time += Time.deltaTime;
        List<Component> components = Object.FindObjectsOfType<Component>().ToList();
        components.ForEach(c => c.NewFrame());
        List<Behaviour> behaviours = components.OfType<Behaviour>().Where(b => b.enabled).ToList();
        // Only Start and Update are sent; Awake and OnEnable never are, unlike Unity.
        behaviours.Where(_started.Add).ToList().ForEach(b => Send(b, "Start"));
        behaviours.ForEach(b => Send(b, "Update"));
        // Coroutines on an inactive object pause and resume later. Unity stops them when the
        // object is deactivated.
        foreach (Coroutine coroutine in Coroutines.Where(c => c.Owner.gameObject.activeSelf && Due(c.Until)).ToList())
        {
            if (Coroutines.Contains(coroutine)) Resume(coroutine);
        }

        // Trigger messages go to both objects when a pair, one of them a trigger, starts or stops overlapping.
        Collider[] colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();
        // No Rigidbody is needed here, while Unity sends trigger messages only when one of the
        // pair has one.
        HashSet<(Collider, Collider)> touching = colliders.SelectMany((a, i) => colliders.Skip(i + 1)
            .Where(b => (a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Overlap(a.bounds, b.bounds))
            .Select(b => (a, b))).ToHashSet();
        touching.Except(_touching).ToList().ForEach(pair => SendBoth(pair, "OnTriggerEnter"));
        _touching.Except(touching).ToList().ForEach(pair => SendBoth(pair, "OnTriggerExit"));
        _touching = touching;

        foreach ((GameObject target, float due) in Destroys.Where(d => Due(d.Due)).ToList())
        {
            Destroys.Remove((target, due));
            Coroutines.RemoveAll(c => c.Owner.gameObject == target);
            Objects.Remove(target);
        }
        Input.EndFrame();
    }

    internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        var coroutine = new Coroutine(owner, routine);
        Coroutines.Add(coroutine);
        Resume(coroutine);
    }

    // Runs the coroutine to its next yield: null waits one frame, WaitForSeconds its game time.
    private static void Resume(Coroutine coroutine)
    {
        if (!coroutine.Routine.MoveNext()) Coroutines.Remove(coroutine);
        coroutine.Until = Time.time + (coroutine.Routine.Current is WaitForSeconds wait ? wait.Seconds : Time.deltaTime);
    }

    private static bool Due(float time) => Time.time + Time.deltaTime / 2 >= time;

    private static bool Overlap(Bounds a, Bounds b) =>
        Enumerable.Range(0, 3).All(i => a.min[i] < b.max[i] && b.min[i] < a.max[i]);

    private static void SendBoth((Collider A, Collider B) pair, string message)
    {
        pair.A.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(m => Send(m, message, pair.B));
        pair.B.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(m => Send(m, message, pair.A));
    }

    /// <summary>Calls the message by name, private ones included, as the engine does.</summary>
    internal static void Send(Component target, string message, params object[] args) =>
        target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, args);
}
