// Stand-in for the Unity engine: the frame loop, time, input, scenes and the host's hooks,
// written from what the game's scripts call. Scripts' messages are found by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>What the host calls to drive the stand-in.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static IReadOnlyList<GameObject> Objects { get { return objects; } }

        public static GameObject Prefab(string name)
        {
            return new GameObject(name, false);
        }

        /// <summary>The first component of that type on a scene object, active or not.</summary>
        public static Component Find(Type type)
        {
            foreach (GameObject go in objects)
            {
                Component c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>Awake, Start, Update, the physics step, destroys, then a scene load.</summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            MonoBehaviour[] now = scripts.ToArray();
            foreach (MonoBehaviour s in now)
            {
                // Unity calls Awake as soon as a component is added to an active object. This stub
                // defers Awake to the start of the next Frame, and an inactive object's scripts
                // wait until it is active.
                if (s.awoken || s.destroyed || !s.gameObject.activeSelf) continue;
                s.awoken = true;
                Send(s, "Awake");
            }
            foreach (MonoBehaviour s in now)
            {
                if (s.started || !s.awoken || !s.Live) continue;
                s.started = true;
                Send(s, "Start");
            }
            foreach (MonoBehaviour s in now)
            {
                if (s.started && s.Live) Send(s, "Update");
            }
            Physics2D.Step(deltaTime);
            DestroyQueued();
            Input.EndFrame();
            SceneManagement.SceneManager.LoadPending();
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour m) { m.awoken = m.started = false; scripts.Add(m); }
            if (c is Collider2D col) colliders.Add(col);
            if (c is Rigidbody2D body) bodies.Add(body);
        }

        internal static void Send(MonoBehaviour s, string message, params object[] args)
        {
            Type type = s.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                messages[(type, message)] = method;
            }
            method?.Invoke(s, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        internal static void SendToObject(GameObject go, string message, object arg)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour s && !s.destroyed) Send(s, message, arg);
            }
        }

        internal static void DestroyQueued()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] queued = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in queued)
                {
                    if (o is GameObject go && !go.destroyed)
                    {
                        go.destroyed = true;
                        kept.Remove(go);
                        foreach (Component c in go.components) Remove(c);
                    }
                    else if (o is Component c && !c.destroyed)
                    {
                        c.gameObject.components.Remove(c);
                        Remove(c);
                    }
                }
            }
            objects.RemoveAll(go => go.destroyed);
            scripts.RemoveAll(s => s.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(b => b.destroyed);
        }

        static void Remove(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour s && s.awoken) Send(s, "OnDestroy");
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        internal static float time;
    }

    public enum KeyCode
    {
        A, D, L, Q, S, W, Z, Space, LeftArrow, RightArrow, UpArrow, DownArrow
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        /// <summary>True only in the first frame the key is held.</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            return pressed.Contains(key);
        }

        public static void Hold(KeyCode key)
        {
            if (held.Add(key)) pressed.Add(key);
        }

        public static void Release(KeyCode key)
        {
            held.Remove(key);
            pressed.Remove(key);
        }

        internal static void EndFrame()
        {
            pressed.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            // Writes to standard output, where Unity writes to its console and log file.
            Console.WriteLine(message);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 800 by 600, unlike Unity, which reports the actual window size.
        /// </summary>
        public static int width { get { return 800; } }
        public static int height { get { return 600; } }
    }

    public static class Application
    {
        public static bool QuitRequested { get; private set; }

        public static void Quit()
        {
            // Only sets a flag that Program's loops check, whereas Unity closes the running
            // player.
            QuitRequested = true;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string pending;

        /// <summary>The host registers the code that builds each scene's objects.</summary>
        public static void Register(string sceneName, Action build)
        {
            builders[sceneName] = build;
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName)
        {
            pending = sceneName;
        }

        internal static void LoadPending()
        {
            if (pending == null) return;
            Action build = builders[pending];
            pending = null;
            foreach (GameObject go in Engine.objects)
            {
                if (!Engine.kept.Contains(go)) Object.Destroy(go);
            }
            Engine.DestroyQueued();
            build();
        }
    }
}
