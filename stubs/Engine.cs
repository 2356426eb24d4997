// Stand-in for the Unity engine, not Unity itself: the host's part. A run builds its scene in code, then steps frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class Engine
{
    public static readonly List<GameObject> objects = new();
    internal static readonly List<Object> toDestroy = new();
    static HashSet<(BoxCollider, BoxCollider)> touching = new();
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // Keeps a prefab out of the scene, as an asset is.
    public static GameObject Prefab(GameObject prefab)
    {
        objects.Remove(prefab);
        return prefab;
    }

    // Sets a field, private [SerializeField] ones too, as a loaded scene does.
    public static void Set(object target, string field, object value) => target.GetType().GetField(field, Members).SetValue(target, value);

    // Held down for the next frame only.
    public static void Press(string buttonName) => Input.pressed.Add(buttonName);

    // An empty scene.
    public static void Clear()
    {
        objects.Clear();
        toDestroy.Clear();
        touching.Clear();
        Input.pressed.Clear();
    }

    public static void Step(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        List<MonoBehaviour> scripts = Scripts(objects.ToArray());
        List<MonoBehaviour> fresh = scripts.Where(s => !s.started).ToList();
        fresh.ForEach(s => Send(s, "Awake"));
        fresh.ForEach(s => { s.started = true; Send(s, "Start"); });

        foreach (GameObject go in objects)
        {
            Rigidbody body = go.GetComponent<Rigidbody>();
            if (body != null) go.transform.position = go.transform.position + body.velocity * deltaTime;
        }
        Contacts();

        scripts.ForEach(s => Send(s, "Update"));

        foreach (Object o in toDestroy)
        {
            o.destroyed = true;
            if (o is GameObject go && objects.Remove(go)) go.components.ForEach(c => c.destroyed = true);
        }
        toDestroy.Clear();
        Input.pressed.Clear();
    }

    // A gizmo pass, as the editor draws one.
    public static void DrawGizmos()
    {
        Gizmos.lines.Clear();
        Scripts(objects.ToArray()).ForEach(s => Send(s, "OnDrawGizmos"));
    }

    // Enter and exit messages for the pairs of enabled boxes, one with a Rigidbody, that begin or stop overlapping.
    static void Contacts()
    {
        List<BoxCollider> boxes = objects.SelectMany(o => o.components.OfType<BoxCollider>()).Where(b => b.enabled).ToList();
        HashSet<(BoxCollider, BoxCollider)> now = new();
        for (int i = 0; i < boxes.Count; i++)
        {
            for (int j = i + 1; j < boxes.Count; j++)
            {
                BoxCollider a = boxes[i], b = boxes[j];
                Vector3 gap = a.transform.position - b.transform.position, reach = (a.size + b.size) * 0.5f;
                if (a.gameObject != b.gameObject && (a.GetComponent<Rigidbody>() != null || b.GetComponent<Rigidbody>() != null)
                    && Math.Abs(gap.x) < reach.x && Math.Abs(gap.y) < reach.y && Math.Abs(gap.z) < reach.z)
                {
                    now.Add((a, b));
                }
            }
        }
        foreach ((BoxCollider a, BoxCollider b) in now.Except(touching).ToList()) Touch(a, b, "Enter");
        foreach ((BoxCollider a, BoxCollider b) in touching.Except(now).ToList()) Touch(a, b, "Exit");
        touching = now;
    }

    // OnTrigger... when one of the two is a trigger, else OnCollision..., to the scripts of both objects.
    static void Touch(Collider a, Collider b, string phase)
    {
        bool trigger = a.isTrigger || b.isTrigger;
        string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
        Scripts(a.gameObject).ForEach(s => Send(s, message, trigger ? (object)b : new Collision()));
        Scripts(b.gameObject).ForEach(s => Send(s, message, trigger ? (object)a : new Collision()));
    }

    static List<MonoBehaviour> Scripts(params GameObject[] gos) => gos.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

    // Found by name, private methods included, as Unity does.
    static void Send(MonoBehaviour script, string message, params object[] args) =>
        script.GetType().GetMethod(message, Members)?.Invoke(script, BindingFlags.DoNotWrapExceptions, null, args, null);
}
