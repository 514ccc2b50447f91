// Stand-in for the Unity engine: objects, components, behaviours and the frame loop that the
// player steps. Not the engine; just enough of it for the app's scripts to run as they would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && this == null; }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>Removes the object at the end of the frame; it compares equal to null from then on.</summary>
        public static void Destroy(Object obj)
        {
            if (!(obj is null)) EngineLoop.destroyQueue.Add(obj);
        }

        /// <summary>
        /// Copies a GameObject (or a component's GameObject) with its children and components. Public
        /// fields of scripts and all fields of built-in components are copied; lists and arrays are
        /// copied, and references to parts of the original point at the copy's parts.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(source, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            copy.transform.localPosition = source.transform.position;
            EngineLoop.Activate(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            // Every copy, the root included, keeps its source's name, whereas Unity appends
            // "(Clone)" to the name of the root copy.
            var copy = new GameObject(source.name, source.activeSelf, source.transform is RectTransform);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.transform.CopyLocal(source.transform);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.components)
            {
                if (component is Transform) continue;
                var made = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(made);
                map[component] = made;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool script = from is MonoBehaviour;
            for (var type = from.GetType(); type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                // For scripts, only public fields are copied here. Unity's Instantiate also copies
                // private fields marked SerializeField, and it leaves out public fields marked
                // NonSerialized, which this stub does copy.
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | (script ? 0 : BindingFlags.NonPublic);
                foreach (var field in type.GetFields(flags))
                {
                    if (field.IsInitOnly || field.FieldType.IsSubclassOf(typeof(Delegate))) continue;
                    field.SetValue(to, CopyValue(field.GetValue(from), map));
                }
            }
            if (from is Behaviour b) ((Behaviour)to).enabledState = b.enabledState;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfState = true;
        public Transform transform { get; private set; }
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true, false) { }

        internal GameObject(string name, bool active, bool rect)
        {
            this.name = name;
            activeSelfState = active;
            transform = rect ? new RectTransform() : new Transform();
            Attach(transform);
            EngineLoop.objects.Add(this);
        }

        /// <summary>A GameObject of the UI, with a RectTransform, as the engine makes for UI objects.</summary>
        public static GameObject CreateUI(string name) { return new GameObject(name, true, true); }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfState; } }
        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelfState && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfState) return;
            bool was = activeInHierarchy;
            activeSelfState = value;
            if (was != activeInHierarchy) EngineLoop.ActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            Attach(c);
            EngineLoop.Added(c);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) where T : Component
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return null;
        }

        public T GetComponentInParent<T>() where T : Component
        {
            // Inactive GameObjects are searched here too, while Unity's GetComponentInParent
            // without includeInactive returns only components on active GameObjects.
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }

        public IEnumerable<Component> GetComponents() { return components.Where(c => !c.destroyed).ToList(); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : Component { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() where T : Component { return gameObject.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool enabledState = true;
        internal bool awoken;
        internal bool started;

        public bool enabled
        {
            get { return enabledState; }
            set
            {
                if (value == enabledState) return;
                enabledState = value;
                if (awoken && gameObject.activeInHierarchy) EngineLoop.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return enabledState && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopAllCoroutines() { coroutines.Clear(); }
    }

    public sealed class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float resumeAt;
        int steppedFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready { get { return Time.frameCount > steppedFrame && Time.time >= resumeAt; } }

        /// <summary>Runs the routine to its next yield; false once it has ended.</summary>
        internal bool Step()
        {
            steppedFrame = Time.frameCount;
            while (stack.Count > 0)
            {
                bool more;
                try { more = stack.Peek().MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; stack.Clear(); }
                if (!more)
                {
                    if (stack.Count > 0) stack.Pop();
                    continue;
                }
                object current = stack.Peek().Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                if (current is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
                return true;
            }
            owner.coroutines.Remove(this);
            return false;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    /// <summary>
    /// The engine's player loop, stepped by the player: Awake, OnEnable/OnDisable, Start, Update,
    /// coroutines, OnRenderImage of the main camera's behaviours, and destruction at the end of the frame.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool loading;

        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Forgets every object and the engine's static state, for a fresh start.</summary>
        public static void Reset()
        {
            objects.Clear();
            destroyQueue.Clear();
            QuitRequested = false;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            Input.Clear();
            PlayerPrefs.Unload();
            RemoteSettings.Reset();
            NativeToolkit.Reset();
            Purchasing.UnityPurchasing.StorePays = false;
            Advertisements.Advertisement.Answer = Advertisements.ShowResult.Finished;
            RenderTexture.active = null;
        }

        /// <summary>While a scene loads, Awake and OnEnable wait until EndSceneLoad, as in the engine.</summary>
        public static void BeginSceneLoad() { loading = true; }

        public static void EndSceneLoad()
        {
            loading = false;
            foreach (var go in objects.ToList()) Activate(go, false);
        }

        internal static void Activate(GameObject go, bool children = true)
        {
            if (loading || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToList()) Wake(c);
            if (children) foreach (var child in go.transform.children.ToList()) Activate(child.gameObject);
        }

        static void Wake(Component c)
        {
            if (!(c is Behaviour b) || c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
                if (b.enabledState && c.gameObject.activeInHierarchy) Call(b, "OnEnable");
            }
        }

        internal static void Added(Component c)
        {
            if (c is Collider2D collider) collider.FitToSprite();
            if (!loading) Wake(c);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (var b in Behaviours(go))
            {
                if (!b.awoken)
                {
                    if (nowActive && !loading) Wake(b);
                }
                else if (b.enabledState)
                {
                    Call(b, nowActive ? "OnEnable" : "OnDisable");
                }
            }
            foreach (var child in go.transform.children.ToList())
            {
                if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, nowActive);
            }
        }

        static List<Behaviour> Behaviours(GameObject go) { return go.components.OfType<Behaviour>().Where(b => !b.destroyed).ToList(); }

        static MethodInfo Method(Type type, string method)
        {
            if (!methods.TryGetValue((type, method), out var info))
            {
                info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                methods[(type, method)] = info;
            }
            return info;
        }

        internal static void Call(Behaviour target, string method, params object[] args)
        {
            var info = Method(target.GetType(), method);
            if (info == null) return;
            try
            {
                info.Invoke(target, info.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static List<MonoBehaviour> LiveScripts()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>())
                .Where(b => !b.destroyed && b.enabledState && b.awoken).ToList();
        }

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            var scripts = LiveScripts();
            foreach (var b in scripts)
            {
                if (!b.started && !b.destroyed && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
            }
            foreach (var b in scripts)
            {
                if (b.started && !b.destroyed && b.isActiveAndEnabled) Call(b, "Update");
            }
            foreach (var b in LiveScripts())
            {
                foreach (var co in b.coroutines.ToList())
                {
                    // Coroutines of a disabled script, or of one on an inactive object, pause here
                    // and resume once the script is live again. In Unity, disabling a script
                    // leaves its coroutines running, and deactivating its GameObject stops them
                    // for good.
                    if (b.isActiveAndEnabled && co.Ready) co.Step();
                }
            }
            RenderMainCamera();
            if (Time.frameCount == 1) RemoteSettings.Fetch();
            Input.EndFrame();
            // Destruction here comes after OnRenderImage has run, whereas Unity completes pending
            // destruction after the Update loop and before rendering.
            DestroyPending();
        }

        static void RenderMainCamera()
        {
            var camera = Camera.main;
            if (camera == null) return;
            var source = new RenderTexture(camera.pixelWidth, camera.pixelHeight, 24);
            camera.RenderLater(source);
            foreach (var b in Behaviours(camera.gameObject).OfType<MonoBehaviour>().Where(b => b.enabledState))
            {
                if (Method(b.GetType(), "OnRenderImage") == null) continue;
                var destination = new RenderTexture(source.width, source.height, 24);
                RenderTexture.active = source;
                Call(b, "OnRenderImage", source, destination);
                source = destination;
            }
            RenderTexture.active = null;
        }

        static void DestroyPending()
        {
            while (destroyQueue.Count > 0)
            {
                var pending = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (var obj in pending) DestroyNow(obj);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                // OnDestroy is never called in either branch; only OnDisable runs, while Unity
                // also calls OnDestroy on a destroyed behaviour that has been awoken.
                if (go.activeInHierarchy) foreach (var b in Behaviours(go)) if (b.awoken && b.enabledState) Call(b, "OnDisable");
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components) c.destroyed = true;
                go.transform.SetParent(null, false);
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.awoken && b.enabledState && c.gameObject.activeInHierarchy) Call(b, "OnDisable");
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        /// <summary>The app goes to the background (true) or comes back (false).</summary>
        public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

        /// <summary>Quits as the phone would: OnApplicationQuit, then the preferences are written.</summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        static void Broadcast(string method, params object[] args)
        {
            foreach (var b in LiveScripts()) Call(b, method, args);
        }

        /// <summary>Every live GameObject of the scene.</summary>
        public static IEnumerable<GameObject> Objects { get { return objects.Where(o => !o.destroyed).ToList(); } }
    }
}
