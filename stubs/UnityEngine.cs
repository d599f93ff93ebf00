// Stand-in for UnityEngine, the game engine: objects, components and the math that src/ and the start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name = "";

    // Oblivious to nullability, as the engine is
#nullable disable
    public static T Instantiate<T>(T original) where T : Object => (T)original.Clone();

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
    {
        var clone = Instantiate(original);
        if (clone is GameObject gameObject)
        {
            gameObject.transform.parent = parent;
            gameObject.transform.position = position;
        }

        return clone;
    }
#nullable restore

    // Detaches the object from its parent; a finalizer may call it
    public static void Destroy(Object? obj)
    {
        // Nothing else is torn down here; the object keeps its components and does not compare
        // equal to null, unlike Unity's Destroy.
        if (obj is GameObject gameObject) gameObject.transform.parent = null;
    }

    // There are no scenes to unload
    public static void DontDestroyOnLoad(Object target) { }

    internal virtual Object Clone() => (Object)MemberwiseClone();
}

public class GameObject : Object
{
    private List<Component> _components = new();
    internal List<GameObject> Children = new();

    public string tag = "Untagged";
    public bool activeSelf { get; private set; } = true;
    public Transform transform => (Transform)_components[0];

    public GameObject(string name = "GameObject", params Type[] components)
    {
        this.name = name;
        AddComponent(typeof(Transform));
        foreach (var type in components) AddComponent(type);
    }

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        _components.Add(component);
        // Start runs at once here, while Unity calls it just before the component's first Update.
        if (activeSelf) component.SendMessage("Awake", "OnEnable", "Start");
        return component;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault()!;

    /// <summary>
    /// Inactive children are included here, while Unity skips them unless includeInactive is true.
    /// </summary>
    public T[] GetComponentsInChildren<T>() =>
        _components.OfType<T>().Concat(Children.SelectMany(child => child.GetComponentsInChildren<T>())).ToArray();

    public void SetActive(bool value)
    {
        if (value == activeSelf) return;
        activeSelf = value;
        // Only this object's components get the message; unlike Unity, children are not
        // deactivated along with their parent.
        SendMessage(value ? "OnEnable" : "OnDisable");
    }

    public void SendMessage(string methodName)
    {
        foreach (var component in _components) component.SendMessage(methodName);
    }

    internal override Object Clone()
    {
        var clone = (GameObject)base.Clone();
        clone._components = _components.Select(component => component.Copy(clone)).ToList();
        clone.Children = new List<GameObject>();
        foreach (var child in Children) ((GameObject)child.Clone()).transform.parent = clone.transform;
        if (activeSelf) clone._components.ForEach(component => component.SendMessage("Awake", "OnEnable", "Start"));
        return clone;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; } = null!;
    public Transform transform => gameObject.transform;

    public bool CompareTag(string tag) => gameObject.tag == tag;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    internal Component Copy(GameObject owner)
    {
        var copy = (Component)MemberwiseClone();
        copy.gameObject = owner;
        return copy;
    }

    // The engine calls these messages on a behaviour by name
    internal void SendMessage(params string[] methodNames)
    {
        foreach (var methodName in methodNames)
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, null);
    }
}

public class Transform : Component
{
    private Transform? _parent;
    /// <summary>
    /// Position is stored per object and does not follow the parent, while in Unity moving a
    /// transform moves its children.
    /// </summary>
    public Vector3 position;
    public Vector3 localScale = Vector3.one;

    public Transform? parent
    {
        get => _parent;
        set
        {
            lock (typeof(Transform))
            {
                _parent?.gameObject.Children.Remove(gameObject);
                _parent = value;
                value?.gameObject.Children.Add(gameObject);
            }
        }
    }

    // Rotations are not kept
    public void LookAt(Vector3 worldPosition, Vector3 worldUp) { }
}

public class MonoBehaviour : Component
{
    // Runs the whole coroutine at once
    public void StartCoroutine(IEnumerator routine)
    {
        while (routine.MoveNext()) { }
    }
}

public class AudioSource : Component
{
    public AudioClip? clip;
    public float pitch = 1, volume = 1, spatialBlend = 1, maxDistance = 500;
    public bool isPlaying { get; private set; }

    public void Play() => isPlaying = true;
}

public class AudioClip : Object { }

public class AudioListener : Component { }

public class ParticleSystem : Component { }

public class WaitForSeconds
{
    public WaitForSeconds(float seconds) { }
}

[AttributeUsage(AttributeTargets.Method)]
public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 one => new(1, 1, 1);
    public static Vector3 up => new(0, 1, 0);
    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

    public static Vector3 Normalize(Vector3 value) => value.magnitude > 1e-5f ? value / value.magnitude : default;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
    public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => a + (b - a) * t;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);

    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

// Rotations are not kept
public struct Quaternion
{
    public static Quaternion identity => default;
    public static Quaternion LookRotation(Vector3 forward) => default;
    public static Quaternion Euler(float x, float y, float z) => default;
}

public struct Ray
{
    private readonly Vector3 _origin, _direction;

    public Ray(Vector3 origin, Vector3 direction)
    {
        _origin = origin;
        _direction = Vector3.Normalize(direction);
    }

    public Vector3 GetPoint(float distance) => _origin + _direction * distance;
}

public static class Mathf
{
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
    public static float Clamp01(float value) => Math.Max(0, Math.Min(1, value));
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
}

public static class Random
{
    private static readonly System.Random _random = new();

    public static float Range(float minInclusive, float maxInclusive) =>
        minInclusive + (float)_random.NextDouble() * (maxInclusive - minInclusive);

    public static int Range(int minInclusive, int maxExclusive) => _random.Next(minInclusive, maxExclusive);
}

public static class Time
{
    // The host sets it each frame
    public static float deltaTime { get; set; }
}
