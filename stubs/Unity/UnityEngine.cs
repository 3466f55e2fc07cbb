// Stand-in for the Unity engine (UnityEngine): the members that the TV station's scripts and its start call,
// behaving as Unity does where the scripts rely on it. Written for this project; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static GameObject Instantiate(GameObject original)
        {
            var copies = new Dictionary<object, object>();
            GameObject copy = Copy(original, null, copies);
            foreach (Component component in copies.Values.OfType<Component>())
                Remap(component, copies);
            copy.name = original.name + "(Clone)";
            if (copy.activeInHierarchy)
                Engine.Enable(copy, true);
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<object, object> copies)
        {
            var copy = new GameObject(original.name);
            copy.activeSelf = original.activeSelf;
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            if (parent != null)
                copy.transform.SetParent(parent, false);
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                var clone = (Component)component.MemberwiseClone();
                copies[component] = clone;
                copy.components.Add(clone);
            }
            foreach (Transform child in original.transform)
                Copy(child.gameObject, copy.transform, copies);
            return copy;
        }

        static void Remap(Component component, Dictionary<object, object> copies)
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(component);
                    // Each UnityEvent on a copy starts with no listeners. Unity instead keeps the
                    // listeners wired in the inspector and drops only those added with
                    // AddListener.
                    if (value is UnityEventBase || value is List<Coroutine>)
                        field.SetValue(component, Activator.CreateInstance(value.GetType()));
                    else if (value != null && copies.TryGetValue(value, out object copy))
                        field.SetValue(component, copy);
                }
            }
        }

        /// <summary>
        /// Unity's Destroy also takes a component or asset, and a destroyed object then compares
        /// equal to null. Here only a GameObject is taken, and references to it stay non-null.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            Engine.destroyed.Add(obj);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isDestroyed;

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy => activeSelf && !isDestroyed
            && (transform.parent == null ? Engine.roots.Contains(this) : transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
            Engine.roots.Add(this);
            foreach (Type type in components)
                AddComponent(type);
        }

        /// <summary>
        /// Only a plain name matches, while Unity also reads a name holding '/' as a path through
        /// the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.Walk(Engine.roots.ToList(), true).FirstOrDefault(go => go.name == name);
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Awake is never sent by this stub, here or anywhere else, while Unity calls it on a
            // new component before OnEnable.
            if (component is Behaviour behaviour && activeInHierarchy)
                Engine.Send(behaviour, "OnEnable");
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            // The object's own component is returned even when the object is inactive. Unity
            // returns a component only from an active object unless includeInactive is set.
            T own = GetComponent<T>();
            if (own != null)
                return own;
            foreach (Transform child in transform)
            {
                T found = child.gameObject.activeInHierarchy ? child.GetComponentInChildren<T>() : default;
                if (found != null)
                    return found;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy)
                Engine.Enable(this, !was);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// worldPositionStays is ignored. Moving under a parent of different activity sends no
        /// OnEnable or OnDisable here, whereas Unity sends them.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parent == null)
                Engine.roots.Remove(gameObject);
            else
                parent.children.Remove(this);
            parent = newParent;
            if (parent == null)
                Engine.roots.Add(gameObject);
            else
                parent.children.Add(this);
        }

        public int GetSiblingIndex()
        {
            return parent.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(index, parent.children.Count), this);
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
                yield return children[i];
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so setting it sends no OnEnable or OnDisable, unlike Unity's
        /// enabled property.
        /// </summary>
        public bool enabled = true;
        internal bool started;
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }

        internal void ResumeCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
                if (coroutine.Due)
                    coroutine.Resume();
            coroutines.RemoveAll(c => c.done);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            // No Awake or OnEnable is sent to the new object, unlike Unity's CreateInstance.
            return new T();
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class Coroutine
    {
        readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        float resumeTime;
        int resumeFrame;
        internal bool done;

        internal Coroutine(IEnumerator routine)
        {
            routines.Push(routine);
        }

        internal bool Due => !done && Engine.frameCount >= resumeFrame && Time.time >= resumeTime;

        internal void Resume()
        {
            try
            {
                while (routines.Count > 0)
                {
                    if (!routines.Peek().MoveNext())
                    {
                        routines.Pop();
                        continue;
                    }
                    object yielded = routines.Peek().Current;
                    if (yielded is IEnumerator nested)
                    {
                        routines.Push(nested);
                        continue;
                    }
                    resumeFrame = Engine.frameCount + 1;
                    resumeTime = yielded is WaitForSeconds wait ? Time.time + wait.seconds : 0;
                    return;
                }
            }
            catch (Exception e)
            {
                Engine.Log(e);
            }
            done = true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // The host's side of Unity, which has no public API there: the scene's root objects and the player loop.
    public static class Engine
    {
        public static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<GameObject> destroyed = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        public static int frameCount { get; private set; }
        public static bool quitting { get; internal set; }

        public static void Clear()
        {
            roots.Clear();
            destroyed.Clear();
            frameCount = 0;
            Time.time = 0;
            quitting = false;
        }

        public static void MakePrefab(GameObject prefab)
        {
            roots.Remove(prefab);
        }

        public static void Step(float deltaTime)
        {
            frameCount++;
            // deltaTime is not capped here, whereas Unity limits it to Time.maximumDeltaTime, a
            // third of a second by default.
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.NextFrame();
            List<Behaviour> live = Behaviours();
            foreach (Behaviour behaviour in live.Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (Behaviour behaviour in live.Where(b => b.enabled && b.gameObject.activeInHierarchy))
                Send(behaviour, "Update");
            // Coroutines of a disabled behaviour are not resumed here, while Unity keeps them
            // running until the object is deactivated or destroyed.
            foreach (MonoBehaviour behaviour in Behaviours().OfType<MonoBehaviour>())
                behaviour.ResumeCoroutines();
            foreach (GameObject go in destroyed.ToArray())
            {
                if (go.isDestroyed)
                    continue;
                if (go.activeInHierarchy)
                    Enable(go, false);
                foreach (GameObject part in Walk(new List<GameObject> { go }, false))
                    foreach (Behaviour behaviour in part.components.OfType<Behaviour>())
                        Send(behaviour, "OnDestroy");
                go.transform.SetParent(null, false);
                roots.Remove(go);
                go.isDestroyed = true;
            }
            destroyed.Clear();
        }

        internal static IEnumerable<GameObject> Walk(List<GameObject> objects, bool activeOnly)
        {
            foreach (GameObject go in objects)
            {
                if (activeOnly && !go.activeSelf)
                    continue;
                yield return go;
                foreach (GameObject child in Walk(go.transform.children.Select(t => t.gameObject).ToList(), activeOnly))
                    yield return child;
            }
        }

        static List<Behaviour> Behaviours()
        {
            return Walk(roots.ToList(), true).SelectMany(go => go.components.OfType<Behaviour>()).Where(b => b.enabled).ToList();
        }

        internal static void Enable(GameObject go, bool enable)
        {
            foreach (Behaviour behaviour in go.components.OfType<Behaviour>())
            {
                if (!enable && behaviour is MonoBehaviour mono)
                    mono.coroutines.Clear();
                Send(behaviour, enable ? "OnEnable" : "OnDisable");
            }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf)
                    Enable(child.gameObject, enable);
        }

        internal static void Send(Behaviour behaviour, string message)
        {
            var key = (behaviour.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
                messages[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Log(e.InnerException);
            }
        }

        internal static void Log(Exception e)
        {
            Console.Error.WriteLine(e);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum KeyCode
    {
        E, O, Q, Space, Escape, LeftControl, RightControl
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Queue<KeyCode[]> presses = new Queue<KeyCode[]>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        // The host's keyboard: the keys go down together on the next frame and up on the one after.
        public static void Press(params KeyCode[] keys)
        {
            presses.Enqueue(keys);
        }

        internal static void NextFrame()
        {
            down.Clear();
            up.Clear();
            if (held.Count > 0)
            {
                up.UnionWith(held);
                held.Clear();
            }
            else if (presses.Count > 0)
            {
                held.UnionWith(presses.Peek());
                down.UnionWith(presses.Dequeue());
            }
        }
    }

    public static class Application
    {
        public static void Quit()
        {
            Engine.quitting = true;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            var json = new JsonObject();
            // Only public fields are written, and nested values go through System.Text.Json's
            // defaults, which skip fields. Unity also writes private fields marked SerializeField
            // and the fields of nested serializable classes.
            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                json[field.Name] = JsonSerializer.SerializeToNode(field.GetValue(obj), field.FieldType);
            return json.ToJsonString();
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
        }
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
