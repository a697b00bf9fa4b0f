// Stand-in for the Unity engine (not Unity): GameObjects with components, the lifecycle called by name,
// coroutines, Invoke and scene loads, run by a frame step that the example and the tests call. Plain, with
// only the members that the game's scripts call; see the README and shared/DESIGN.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// Destroy acts at once in this stub. It removes the object and calls OnDestroy before it
        /// returns, while Unity waits until the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);

        /// <summary>
        /// Only the marked object is kept. A child without its own mark is still destroyed on a
        /// scene load, while Unity keeps the whole hierarchy of a root object.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).kept = true;

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

        /// <summary>
        /// This stub ignores sortMode. Results come in creation order, then in the order each
        /// object's components were added.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            Engine.Objects.Where(g => findObjectsInactive == FindObjectsInactive.Include || g.activeInHierarchy)
                .SelectMany(g => g.components).OfType<T>().ToArray();

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
    }

    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            // Awake runs here even when the GameObject is inactive, and OnEnable is never called.
            // Unity delays Awake until the object is active.
            if (component is MonoBehaviour behaviour) Engine.Added(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        /// <summary>
        /// Only the flag changes. No OnEnable or OnDisable is called, and running coroutines keep
        /// going, while Unity stops them when the GameObject is deactivated.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        /// <summary>
        /// Only an exact name is matched here. Unity's Find also accepts a path with slashes.
        /// </summary>
        public static GameObject Find(string name) => Engine.Objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Transform parent;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));
    }

    public class ScriptableObject : Object { }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float since;
        internal int frame;
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class AsyncOperation
    {
        internal System.Threading.Tasks.Task task;
        public bool isDone => task.IsCompleted;
    }

    /// <summary>The frame loop, which Unity runs itself: the example and the tests call Frame.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static List<MonoBehaviour> pendingAwake; // set while a scene is built: Awake runs once all its fields are filled
        static int frameCount;

        /// <summary>Every live GameObject, in the order they were made.</summary>
        public static IReadOnlyList<GameObject> Objects => objects;

        /// <summary>One frame: Start, Update, coroutines, due Invokes, then a requested scene load.</summary>
        public static void Frame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.NextFrame();
            var behaviours = ActiveBehaviours();
            foreach (var b in behaviours.Where(b => !b.started && !b.destroyed))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in behaviours.Where(b => !b.destroyed)) Call(b, "Update");
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.frame < frameCount && Ready(c)) Step(c);
            coroutines.RemoveAll(c => c.done);
            foreach (var due in invokes.Where(i => i.at <= Time.time).ToArray())
            {
                invokes.Remove(due);
                if (!due.owner.destroyed) Call(due.owner, due.method);
            }
            if (SceneManager.pending != null) LoadScene();
        }

        /// <summary>Destroys every object, kept ones too, and forgets all that was pending: a fresh start.</summary>
        public static void Reset()
        {
            foreach (var g in objects.ToArray()) Destroy(g);
            coroutines.Clear();
            invokes.Clear();
            SceneManager.pending = null;
        }

        static List<MonoBehaviour> ActiveBehaviours() =>
            objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();

        static void LoadScene()
        {
            string scene = SceneManager.pending;
            SceneManager.pending = null;
            foreach (var g in objects.Where(g => !g.kept).ToArray()) Destroy(g);
            SceneManager.CurrentScene = scene;
            pendingAwake = new List<MonoBehaviour>();
            SceneManager.Builder?.Invoke(scene);
            var built = pendingAwake;
            pendingAwake = null;
            foreach (var b in built) Awake(b);
        }

        internal static void Added(MonoBehaviour behaviour)
        {
            if (pendingAwake != null) pendingAwake.Add(behaviour);
            else Awake(behaviour);
        }

        static void Awake(MonoBehaviour behaviour)
        {
            if (behaviour.destroyed) return;
            behaviour.awoken = true;
            Call(behaviour, "Awake");
        }

        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject g)
            {
                foreach (var child in objects.Where(o => o.transform.parent?.gameObject == g).ToArray()) Destroy(child);
                foreach (var component in g.components.ToArray()) Destroy(component);
                objects.Remove(g);
                g.destroyed = true;
            }
            else if (obj is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                if (c is MonoBehaviour b && b.awoken) Call(b, "OnDestroy");
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            Step(c); // as in Unity, the routine runs at once up to its first yield
            if (!c.done) coroutines.Add(c);
            return c;
        }

        /// <summary>
        /// Any other yielded value resumes the routine on the next frame. A yielded IEnumerator or
        /// Coroutine is not run or waited for, unlike in Unity.
        /// </summary>
        static bool Ready(Coroutine c) => c.routine.Current switch
        {
            WaitForSeconds wait => Time.time >= c.since + wait.seconds,
            AsyncOperation operation => operation.isDone,
            _ => true,
        };

        static void Step(Coroutine c)
        {
            try
            {
                c.done = c.owner.destroyed || !c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                c.done = true;
            }
            c.since = Time.time;
            c.frame = frameCount;
        }

        /// <summary>Calls a lifecycle or invoked method by name, private or inherited, as Unity does; an exception is logged.</summary>
        static void Call(object target, string method)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try
                {
                    m.Invoke(target, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogError(e.InnerException.ToString());
                }
                return;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static string pending;

        /// <summary>Builds a scene by name, as its scene file would: the example sets it.</summary>
        public static Action<string> Builder;

        public static string CurrentScene { get; internal set; }

        /// <summary>Loads after the current frame, as in Unity.</summary>
        public static void LoadScene(string sceneName) => pending = sceneName;
    }
}
