// Stand-in for the Unity engine (UnityEngine.dll): objects, GameObjects, components, the
// MonoBehaviour life cycle, coroutines and the frame loop. Plain C#, no rendering. Only the members
// that src/ calls, plus the host side (marked) that the start and the tests use to drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        /// <summary>Deferred to the end of the current frame, as in Unity.</summary>
        public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.QueueDestroy(obj); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original); }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectOfType<T>(false); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            return (T)(object)Engine.FindComponents(typeof(T), includeInactive).FirstOrDefault();
        }
        public static Object FindObjectOfType(Type type) { return Engine.FindComponents(type, false).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.FindComponents(typeof(T), false).Cast<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        internal bool building;
        internal bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Engine.objects.Add(this);
        }

        public string tag { get; set; } = "Untagged";
        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get
            {
                if (!active || destroyed || building) return false;
                Transform parent = transform.parent;
                return parent == null ? !isAsset : parent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>True for a prefab or placeholder kept by Resources, or anything under one.</summary>
        internal bool InAsset
        {
            get
            {
                Transform p = transform.parent;
                return isAsset || (p != null && p.gameObject.InAsset);
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Engine.UpdateActivation(this);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.type) == null) AddComponent(req.type);
            if (type == typeof(RectTransform))
            {
                // A RectTransform takes the place of the plain Transform, as in Unity's UI.
                var rect = new RectTransform();
                rect.go = this;
                transform.MoveTo(rect);
                components[0] = rect;
                return rect;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.UpdateActivation(this);
            return c;
        }

        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public T GetComponent<T>() { return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            // Depth first, this object included; inactive children are skipped unless asked for.
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform)
                if (includeInactive || child.gameObject.activeSelf) Collect(child.gameObject, includeInactive, found);
        }

        /// <summary>
        /// Compares the whole name with each object's name, in creation order; Unity's
        /// GameObject.Find also reads a name containing '/' as a path through the hierarchy, which
        /// this stub does not.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public new string name { get { return go.name; } set { go.name = value; } }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        /// <summary>
        /// Transform here keeps only localScale, with no position or rotation, local or world.
        /// </summary>
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent { get { return parentT; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }
        /// <summary>
        /// worldPositionStays is ignored and only the parent and child lists change; Unity, when it
        /// is true, adjusts the local position, rotation and scale so the world pose stays the
        /// same.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parentT != null) parentT.children.Remove(this);
            parentT = newParent;
            if (newParent != null) newParent.children.Add(this);
            Engine.UpdateActivation(gameObject);
        }

        internal void MoveTo(Transform other)
        {
            other.parentT = parentT;
            other.children = children;
            other.localScale = localScale;
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = other;
            foreach (Transform child in children) child.parentT = other;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 offsetMin;
        public Vector2 offsetMax;
    }

    public class Behaviour : Component
    {
        internal bool awoken, onEnabled, started;

        /// <summary>
        /// Behaviour has no enabled flag in this stub, so this is the object's activeInHierarchy
        /// alone; Unity's isActiveAndEnabled also requires the behaviour itself to be enabled.
        /// </summary>
        public bool isActiveAndEnabled { get { return gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public static void print(object message) { Debug.Log(message); }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> waitingFor;
        internal bool done;
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    /// <summary>
    /// Host side: the frame loop and scene bookkeeping. The start and the tests drive the program
    /// through RunFrame; src/ never calls this class.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();

        /// <summary>Simulated seconds since the start; each frame adds DeltaTime.</summary>
        public static double Time { get; private set; }
        public const double DeltaTime = 0.05;

        /// <summary>Runs one frame: Start for new behaviours, Update, coroutines, then the deferred destroys.</summary>
        public static void RunFrame()
        {
            Time += DeltaTime;
            var live = Behaviours().ToList();
            foreach (Behaviour b in live.Where(b => !b.started && b.isActiveAndEnabled && !b.destroyed))
            {
                b.started = true;
                Send(b, "Start");
            }
            // Only Start and Update are sent in a frame here; FixedUpdate and LateUpdate, which
            // Unity also calls, never run.
            foreach (Behaviour b in live.Where(b => b.started && b.isActiveAndEnabled && !b.destroyed))
                Send(b, "Update");
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                    continue;
                }
                if (co.waitingFor == null || co.waitingFor()) Step(co);
            }
            coroutines.RemoveAll(c => c.done);
            FlushDestroys();
        }

        public static void RunFrames(int count) { for (int i = 0; i < count; i++) RunFrame(); }

        /// <summary>Runs frames until the condition holds or the real-time timeout passes; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, double timeoutSeconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                RunFrame();
                System.Threading.Thread.Sleep(2);
            }
            return true;
        }

        /// <summary>Destroys every object, prefab and coroutine, so a new scene can be built.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToList()) QueueDestroy(go);
            FlushDestroys();
            objects.Clear();
            coroutines.Clear();
            Resources.registry.Clear();
            Application.quitRequested = false;
        }

        static IEnumerable<Behaviour> Behaviours()
        {
            return objects.ToList().SelectMany(g => g.components.OfType<Behaviour>().ToList());
        }

        internal static IEnumerable<Component> FindComponents(Type type, bool includeInactive)
        {
            return objects.ToList()
                .Where(g => !g.destroyed && !g.InAsset && (includeInactive || g.activeInHierarchy))
                .SelectMany(g => g.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
        }

        internal static void Send(Behaviour target, string message)
        {
            Type type = target.GetType();
            string key = type.FullName + "." + message;
            MethodInfo method;
            if (!messages.TryGetValue(key, out method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            if (method == null) return;
            try
            {
                object result = method.Invoke(target, null);
                if (result is IEnumerator) StartCoroutine((MonoBehaviour)target, (IEnumerator)result);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Awake and OnEnable when a behaviour becomes active, OnDisable when it stops being so.</summary>
        internal static void UpdateActivation(GameObject go)
        {
            bool active = go.activeInHierarchy;
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToList())
            {
                if (b.destroyed) continue;
                if (active && !b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
                if (active && !b.onEnabled)
                {
                    b.onEnabled = true;
                    Send(b, "OnEnable");
                }
                else if (!active && b.onEnabled)
                {
                    b.onEnabled = false;
                    Send(b, "OnDisable");
                }
            }
            foreach (Transform child in go.transform) UpdateActivation(child.gameObject);
        }

        internal static void QueueDestroy(Object obj) { lock (destroyQueue) destroyQueue.Add(obj); }

        static void FlushDestroys()
        {
            while (true)
            {
                Object[] pending;
                lock (destroyQueue)
                {
                    pending = destroyQueue.ToArray();
                    destroyQueue.Clear();
                }
                if (pending.Length == 0) return;
                foreach (Object obj in pending)
                {
                    if (obj.destroyed) continue;
                    if (obj is GameObject) DestroyTree((GameObject)obj, true);
                    else if (obj is Component) DestroyComponent((Component)obj);
                    else obj.destroyed = true;
                }
            }
        }

        static void DestroyTree(GameObject go, bool detach)
        {
            foreach (Behaviour b in go.components.OfType<Behaviour>())
            {
                if (b.onEnabled)
                {
                    b.onEnabled = false;
                    Send(b, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToList()) DestroyTree(child.gameObject, false);
            foreach (Component c in go.components) DestroyComponent(c);
            go.destroyed = true;
            if (detach && go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
            objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            var b = c as Behaviour;
            if (b != null)
            {
                if (b.onEnabled)
                {
                    b.onEnabled = false;
                    Send(b, "OnDisable");
                }
                if (b.awoken) Send(b, "OnDestroy");
                coroutines.RemoveAll(co => co.owner == b);
            }
            c.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        /// <summary>Runs a coroutine up to its next yield and records what it waits for.</summary>
        static void Step(Coroutine co)
        {
            co.waitingFor = null;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is CustomYieldInstruction)
                {
                    var wait = (CustomYieldInstruction)current;
                    if (!wait.keepWaiting) continue;
                    co.waitingFor = () => !wait.keepWaiting;
                    return;
                }
                if (current is IEnumerator)
                {
                    co.stack.Push((IEnumerator)current);
                    continue;
                }
                if (current is Coroutine)
                {
                    var other = (Coroutine)current;
                    co.waitingFor = () => other.done;
                    return;
                }
                if (current is WaitForSeconds)
                {
                    // The wait is measured in simulated Time, which grows by DeltaTime each frame
                    // whatever the real time: WaitForSeconds(0.12) yielded at Time T sets until to
                    // T+0.12, so the checks at T+0.05 and T+0.10 fail and the coroutine resumes on
                    // the third frame, at T+0.15.
                    double until = Time + ((WaitForSeconds)current).seconds;
                    co.waitingFor = () => Time >= until;
                    return;
                }
                return; // null or anything else: the next frame
            }
            co.done = true;
        }

        /// <summary>Instantiate: clones the tree and points references inside it at the clones.</summary>
        internal static Object Clone(Object original)
        {
            var asComponent = original as Component;
            GameObject source = asComponent != null ? asComponent.gameObject : original as GameObject;
            // Unity can also instantiate other Object kinds, such as a ScriptableObject, while
            // this stub accepts only GameObjects and components and throws for anything else.
            if (source == null) throw new ArgumentException("Only GameObjects and components can be instantiated here.");
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            foreach (GameObject go in map.Values.OfType<GameObject>()) go.building = false;
            UpdateActivation(root);
            return asComponent != null ? map[asComponent] : root;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { building = true, tag = source.tag };
            go.active = source.activeSelf;
            map[source] = go;
            var rect = source.transform as RectTransform;
            if (rect != null)
            {
                var copy = (RectTransform)go.AddComponent<RectTransform>();
                copy.offsetMin = rect.offsetMin;
                copy.offsetMax = rect.offsetMax;
            }
            go.transform.localScale = source.transform.localScale;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Skip(1).Where(c => !c.destroyed))
            {
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform)
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.transform.parentT = go.transform;
                go.transform.children.Add(childClone.transform);
            }
            return go;
        }

        /// <summary>Copies the serialized fields: public or [SerializeField], not events, delegates or dictionaries.</summary>
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || f.IsInitOnly || f.IsNotSerialized) continue;
                    Type ft = f.FieldType;
                    // UnityEvent fields are skipped, so a clone keeps whatever event its own
                    // constructor made, with none of the original's listeners; Unity serializes an
                    // event's persistent listeners and copies them to the clone.
                    if (typeof(Delegate).IsAssignableFrom(ft) || typeof(Events.UnityEventBase).IsAssignableFrom(ft)
                        || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(Dictionary<,>))) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            var obj = value as Object;
            if (!ReferenceEquals(obj, null))
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            var array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            var list = value as IList;
            if (list != null && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            // Any other reference, such as an instance of a plain serializable class, is returned
            // unchanged, so original and clone share one object; Unity's serializer gives the
            // clone its own copy.
            return value;
        }
    }
}
