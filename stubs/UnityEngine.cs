// Stand-in for the Unity engine, not Unity itself: the objects, components and services that src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool destroyed;

    // False once destroyed, as `if (obj)` reads it in Unity.
    public static implicit operator bool(Object o) => o != null && !o.destroyed;

    // Takes effect at the end of the frame.
    public static void Destroy(Object o) => Engine.toDestroy.Add(o);

    // A copy of the prefab and of its components, at that place.
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        GameObject copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        foreach (Component component in original.components.Where(c => !(c is Transform)))
        {
            Component clone = (Component)component.MemberwiseClone();
            clone.gameObject = copy;
            copy.components.Add(clone);
        }
        return copy;
    }
}

public sealed class GameObject : Object
{
    public string tag = "Untagged";
    public readonly Transform transform;
    internal readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.objects.Add(this);
    }

    public bool activeInHierarchy => !destroyed;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    Component AddComponent(Type type)
    {
        // What [RequireComponent] asks for comes first, as in Unity.
        foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
        {
            if (!components.Any(required.type.IsInstanceOfType)) AddComponent(required.type);
        }
        Component component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag => gameObject.tag;

    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component
{
    internal bool started;
}

public class ScriptableObject : Object { }

public class Texture2D : Object { }

public class Transform : Component
{
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    Transform parent;
    readonly List<Transform> children = new();

    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 forward => rotation * Vector3.forward;

    public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position, Vector3.up);

    // In local space: applied after the current rotation.
    public void Rotate(Vector3 eulers) => rotation = rotation * Quaternion.Euler(eulers);

    // Sets the hierarchy only: positions stay world positions.
    public void SetParent(Transform newParent)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent.children.Add(this);
    }

    public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);

    public IEnumerator GetEnumerator() => children.GetEnumerator();
}

public enum ForceMode { Impulse }

public class Rigidbody : Component
{
    public Vector3 velocity;

    // An impulse changes the velocity by force / mass, with a mass of 1.
    public void AddForce(Vector3 force, ForceMode mode) => velocity = velocity + force;
}

public class Renderer : Component
{
    public bool enabled = true;
}

public class Collider : Component
{
    public bool enabled = true;
    public bool isTrigger;
}

// An axis-aligned box of that size around the position.
public class BoxCollider : Collider
{
    public Vector3 size = new Vector3(1, 1, 1);
}

public class Collision { }

public static class Time
{
    public static float deltaTime { get; internal set; }
}

public static class Input
{
    internal static readonly HashSet<string> pressed = new();

    public static bool GetButtonDown(string buttonName) => pressed.Contains(buttonName);
}

public static class Gizmos
{
    public static Color color;
    // The lines of the last gizmo pass, for a run to read.
    public static readonly List<(Vector3 from, Vector3 to, Color color)> lines = new();

    public static void DrawLine(Vector3 from, Vector3 to) => lines.Add((from, to, color));
}

public class HeaderAttribute : Attribute
{
    public HeaderAttribute(string header) { }
}

public class SerializeField : Attribute { }

public class RequireComponent : Attribute
{
    public readonly Type type;

    public RequireComponent(Type type) { this.type = type; }
}
