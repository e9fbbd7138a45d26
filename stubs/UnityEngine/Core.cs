// Stand-in for the Unity engine's object model (stubs/UnityEngine): Object, Component, Behaviour, MonoBehaviour, GameObject, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] int id = Interlocked.Increment(ref nextId);
        string objName = "";

        public virtual string name { get => objName; set => objName = value; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;

        // Destroyed objects compare equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float t)
        {
            if (obj)
            {
                FrameDriver.QueueDestroy(obj, t);
            }
        }
        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                FrameDriver.DestroyNow(obj);
            }
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
            {
                go.transform.root.gameObject.keep = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static Object Instantiate(Object original) => Instantiate(original, null, false);
        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (!srcGo)
            {
                throw new ArgumentException("The Object you want to instantiate is null or not a game object.");
            }
            var map = new Dictionary<Object, Object>();
            GameObject copy = Cloner.CloneTree(srcGo, map);
            Cloner.FixFields(map);
            copy.name = srcGo.name + "(Clone)";
            copy.transform.SetParentRaw(parent, worldPositionStays);
            copy.InitTree();
            return original is GameObject ? copy : map[original];
        }

        public static T FindObjectOfType<T>() where T : Object =>
            FrameDriver.AllSceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.comps).OfType<T>().FirstOrDefault();
    }

    // Deep copy of a hierarchy for Instantiate: components are copied field by field, references into the copied tree are remapped.
    static class Cloner
    {
        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, true);
            map[src] = go;
            go.activeSelfFlag = src.activeSelfFlag;
            go.tag = src.tag;
            go.layer = src.layer;
            foreach (Component c in src.comps)
            {
                Component n = c is Transform ? go.tr : (Component)Activator.CreateInstance(c.GetType(), true);
                map[c] = n;
                if (!(c is Transform))
                {
                    n.go = go;
                    go.comps.Add(n);
                }
            }
            foreach (Transform child in src.tr.children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.tr.parentT = go.tr;
                go.tr.children.Add(cc.tr);
            }
            return go;
        }

        internal static void FixFields(Dictionary<Object, Object> map)
        {
            foreach (var kv in map.ToList())
            {
                if (kv.Key is Component)
                {
                    CopyFields(kv.Key, kv.Value, map);
                }
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                if (t == typeof(Component))
                {
                    break;
                }
                // Every instance field of the component's own classes is copied unless it is
                // marked NonSerialized, including private fields Unity would not serialise,
                // whereas Unity's Instantiate carries over only serialised fields; objects of
                // other classes, such as dictionaries or plain class instances, end up shared by
                // reference between the original and the copy.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Attributes.HasFlag(FieldAttributes.NotSerialized))
                    {
                        continue;
                    }
                    f.SetValue(dst, Map(f.GetValue(src), map));
                }
            }
        }

        static object Map(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o:
                    return map.TryGetValue(o, out Object m) ? m : o;
                // Each UnityEvent in a copied field becomes a new, empty event of the same type,
                // so none of the original's listeners are carried over, not even persistent ones;
                // Unity copies the persistent listeners it serialises.
                case Events.UnityEventBase e:
                    return Activator.CreateInstance(e.GetType());
                case Array a:
                    var na = (Array)a.Clone();
                    for (int i = 0; i < na.Length; i++) na.SetValue(Map(na.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object x in l) nl.Add(Map(x, map));
                    return nl;
                default:
                    return v;
            }
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public override string name { get => go?.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;
        [NonSerialized] internal bool awoken, started;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                if (go != null && go.activeInHierarchy && awoken)
                {
                    Lifecycle.Call(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }
        public bool isActiveAndEnabled => !destroyed && enabledFlag && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal List<Coroutine> routines = new List<Coroutine>();
        [NonSerialized] internal List<(string method, float at)> invokes = new List<(string, float)>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            routines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.Root == routine)
                {
                    c.Stop();
                }
            }
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in routines.ToArray()) c.Stop();
        }

        public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.time + time));
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> comps = new List<Component>();
        [NonSerialized] internal RectTransform tr;
        [NonSerialized] internal bool activeSelfFlag = true, isAsset, keep;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false)
        {
            InitTree();
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool raw)
        {
            this.name = name;
            tr = new RectTransform { go = this };
            comps.Add(tr);
            FrameDriver.Register(this);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => !destroyed && !isAsset && activeSelfFlag && (tr.parentT == null || tr.parentT.go.activeInHierarchy);
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            ActiveChanged(was);
        }

        // Runs OnEnable/OnDisable on the subtree when the effective state changed.
        internal void ActiveChanged(bool was)
        {
            if (was != activeInHierarchy)
            {
                Propagate(this, !was);
            }
        }

        // Awake/OnEnable for a new hierarchy (new object, clone).
        internal void InitTree()
        {
            if (activeInHierarchy)
            {
                Propagate(this, true);
            }
        }

        // Children that are inactive themselves keep their state.
        static void Propagate(GameObject g, bool now)
        {
            foreach (Behaviour b in g.comps.OfType<Behaviour>().ToArray())
            {
                if (now)
                {
                    Lifecycle.Activate(b);
                }
                else if (b.awoken && b.enabled)
                {
                    Lifecycle.Call(b, "OnDisable");
                    (b as MonoBehaviour)?.StopAllCoroutines();
                }
            }
            foreach (Transform c in g.tr.children.ToArray())
            {
                if (c.go.activeSelfFlag)
                {
                    Propagate(c.go, now);
                }
            }
        }

        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (Transform c in tr.children.ToArray())
            {
                foreach (GameObject g in c.go.Subtree()) yield return g;
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return tr;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            if (c is Behaviour b && activeInHierarchy)
            {
                Lifecycle.Activate(b);
            }
            return c;
        }

        // Engine component types are added blank when missing (the scene is not written); the project's own types are not.
        static bool AutoAdd(Type t) => t.Assembly == typeof(GameObject).Assembly && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract
            && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        /// <summary>
        /// When no live component matches, an engine type is added and returned (see AutoAdd);
        /// Unity's GetComponent returns null and adds nothing.
        /// </summary>
        public Component GetComponent(Type type)
        {
            Component c = comps.FirstOrDefault(x => type.IsInstanceOfType(x) && !x.destroyed);
            if (c == null && AutoAdd(type) && !destroyed)
            {
                c = AddComponent(type);
            }
            return c;
        }
        public T[] GetComponents<T>() => comps.Where(x => x is T && !x.destroyed).Cast<T>().ToArray();

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool found = false;
            foreach (Component c in comps.ToArray())
            {
                if (c is MonoBehaviour)
                {
                    found |= Lifecycle.Call(c, methodName, value);
                }
            }
            if (!found && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>
        /// Unity returns null when no active object matches the name or path. This stub instead
        /// returns an existing root of that name or a new blank object, and creates any missing
        /// path parts under it.
        /// </summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject g in FrameDriver.AllSceneObjects())
            {
                if (g.activeInHierarchy && g.name == parts[^1] && PathEndsWith(g.tr, parts))
                {
                    return g;
                }
            }
            // Materialise a blank object at that place.
            GameObject root = FrameDriver.AllSceneObjects().FirstOrDefault(g => g.tr.parentT == null && g.name == parts[0] && g.activeSelf) ?? new GameObject(parts[0]);
            return parts.Length == 1 ? root : root.tr.Find(string.Join("/", parts.Skip(1))).gameObject;
        }
        static bool PathEndsWith(Transform t, string[] parts)
        {
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parentT)
            {
                if (t == null || t.go.name != parts[i])
                {
                    return false;
                }
            }
            return true;
        }
        internal static GameObject FindWithTag(string tag) => FrameDriver.AllSceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parentT == null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => children.Count;
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = go.activeInHierarchy;
            SetParentRaw(p, worldPositionStays);
            go.ActiveChanged(was);
        }
        internal void SetParentRaw(Transform p, bool worldPositionStays)
        {
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            go.keep &= p == null;
            foreach (GameObject g in go.Subtree()) g.isAsset = p != null && p.go.isAsset;
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
            }
        }

        // Materialising: a missing child is created blank at that index.
        public Transform GetChild(int index)
        {
            if (index < 0)
            {
                throw new UnityException("Transform child out of bounds");
            }
            while (children.Count <= index)
            {
                new GameObject("GameObject").tr.SetParent(this, false);
            }
            return children[index];
        }

        // Materialising: each missing path element is created blank under its parent.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform c = t.children.FirstOrDefault(x => x.go.name == part);
                if (c == null)
                {
                    c = new GameObject(part).tr;
                    c.SetParent(t, false);
                }
                t = c;
            }
            return t;
        }

        public int GetSiblingIndex() => parentT?.children.IndexOf(this) ?? 0;
        public void SetSiblingIndex(int index)
        {
            if (parentT != null)
            {
                parentT.children.Remove(this);
                parentT.children.Insert(Math.Clamp(index, 0, parentT.children.Count), this);
            }
        }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    // Anchors are taken as centred: anchoredPosition is the local x/y position.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
