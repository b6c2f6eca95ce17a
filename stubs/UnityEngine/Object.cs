// Stand-in of the Unity engine: objects, the GameObject / Component / Transform tree and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objName;

        public virtual string name
        {
            get { return objName; }
            set { objName = value; }
        }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return this == o as Object;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.transform.root.gameObject.dontDestroy = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in EngineLoop.Live())
            {
                if (go.activeInHierarchy)
                {
                    Component c = go.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (GameObject go in EngineLoop.Live())
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.components)
                    {
                        if (c is T t)
                        {
                            list.Add(t);
                        }
                    }
                }
            }
            return list.ToArray();
        }

        // Copies the object's tree with its components' state; references inside the tree point
        // at the copies, and every UnityEvent starts new and empty.
        public static T Instantiate<T>(T original) where T : Object
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = CloneTree(source, null, map);
            foreach (Object o in map.Values)
            {
                for (Type t = o.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = f.GetValue(o);
                        if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType))
                        {
                            // Unity's copy keeps an event's persistent listeners set in the
                            // inspector, while here those are dropped as well.
                            f.SetValue(o, Activator.CreateInstance(f.FieldType));
                        }
                        else if (value is Object v && !ReferenceEquals(v, copy) && map.TryGetValue(v, out Object mapped))
                        {
                            f.SetValue(o, mapped);
                        }
                    }
                }
            }
            copy.Awaken();
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            // The copy keeps the source's name, where Unity's Instantiate appends (Clone) to it.
            GameObject go = new GameObject(source.name, null);
            go.tag = source.tag;
            go.activeSelf = source.activeSelf;
            map[source] = go;
            foreach (Component c in source.components)
            {
                // MemberwiseClone copies every field, private unserialized ones included, while
                // Unity's Instantiate copies only serialized fields.
                Component k = (Component)c.MemberwiseClone();
                k.gameObject = go;
                if (k is MonoBehaviour mb)
                {
                    mb.awoken = false;
                    mb.started = false;
                }
                go.components.Add(k);
                map[c] = k;
            }
            go.transform = (Transform)map[source.transform];
            go.transform.children = new List<Transform>();
            go.transform.SetParent(parent);
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, go.transform, map);
            }
            return go;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool dontDestroy;
        public Transform transform;
        public string tag = "Untagged";
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name) : this(name, typeof(Transform))
        {
        }

        // With RectTransform among the types, the object's transform is a RectTransform.
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            EngineLoop.objects.Add(this);
            if (types == null)
            {
                return;
            }
            transform = Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            foreach (Type t in types)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                {
                    AddComponent(t);
                }
            }
        }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Turning an object off sends no OnDisable here, unlike Unity, and turning it on only
            // runs Awake for behaviours not yet awake.
            activeSelf = value;
            if (value)
            {
                Awaken();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            Awaken();
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.Find(c => type.IsInstanceOfType(c));
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> list = new List<T>();
            Collect(transform, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, List<T> list)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in t.gameObject.components)
            {
                if (c is T x)
                {
                    list.Add(x);
                }
            }
            foreach (Transform child in t.children)
            {
                Collect(child, list);
            }
        }

        // Awake for each behaviour of the tree that is active in the hierarchy and not yet awake.
        internal void Awaken()
        {
            if (EngineLoop.building || !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.awoken)
                {
                    mb.awoken = true;
                    EngineLoop.behaviours.Add(mb);
                    // Unity follows each Awake with OnEnable for enabled behaviours, but this stub
                    // never sends OnEnable.
                    mb.SendMessage("Awake");
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Awaken();
            }
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyTree();
            }
            foreach (Component c in components)
            {
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                {
                    if (activeInHierarchy && mb.enabled)
                    {
                        mb.SendMessage("OnDisable");
                    }
                    mb.SendMessage("OnDestroy");
                }
            }
            destroyed = true;
            foreach (Component c in components)
            {
                c.destroyed = true;
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public string tag
        {
            get { return gameObject.tag; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }

        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched too here, whereas Unity's GetComponentInParent skips
            // them unless includeInactive is true.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform root
        {
            get { return parent == null ? this : parent.root; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform newParent)
        {
            // Only the parent link changes, and localPosition and localScale stay as they are,
            // while Unity's SetParent keeps the world position by adjusting them.
            if (parent != null)
            {
                parent.children.Remove(this);
            }
            parent = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
        }

        // Finds a child by a path of names, inactive children included.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public void Translate(float x, float y, float z)
        {
            localPosition = new Vector3(localPosition.x + x, localPosition.y + y, localPosition.z + z);
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 sizeDelta;

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            // The size goes straight into sizeDelta, which matches Unity only when the anchors on
            // that axis coincide; with stretched anchors Unity sets a different sizeDelta.
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // A message is found by name, most-derived class first, private ones of base classes included.
        internal void SendMessage(string message)
        {
            MethodInfo method;
            Type type = GetType();
            if (!messages.TryGetValue((type, message), out method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            if (method != null)
            {
                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException ex)
                {
                    Debug.LogException(ex.InnerException);
                }
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void Invoke(string methodName, float time)
        {
            EngineLoop.invokes.Add((this, methodName, Time.time + time));
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int stamp;
        internal float until;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
