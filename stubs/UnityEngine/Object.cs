// Stand-in for Unity's UnityEngine (engine core): objects, game objects, components, behaviours, messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model. Object gives each object an id and makes destroyed objects
    /// compare equal to null. Lookups run over Engine's shared object list. GameObject owns its
    /// components, keeps the Transform at index 0, and registers behaviours, colliders and bodies
    /// in shared lists as they attach. MonoBehaviour finds message methods by reflection and caches
    /// them per type. Cloner first builds the copied hierarchy while filling a map from originals
    /// to copies. It then copies serialized fields, pointing references inside the hierarchy to the
    /// copies through that map.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    /// <summary>Base of everything the engine owns; a destroyed object compares equal to null.</summary>
    public class Object
    {
        [NonSerialized] internal string objName;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal int id = ++Engine.lastId;

        public string name
        {
            get { return this is Component c ? c.go.objName : objName; }
            set { if (this is Component c) c.go.objName = value; else objName = value; }
        }

        public int GetInstanceID() { return id; }

        internal static bool Alive(Object o) { return (object)o != null && !o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return la == lb;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }
        /// <summary>
        /// Equals compares references only here, so a destroyed object's Equals(null) is false. In
        /// Unity, Equals follows the == operator and treats a destroyed object as null.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return id; }
        public override string ToString() { return string.Format("{0} ({1})", name, GetType().Name); }

        /// <summary>Deep copy of a game object (or of the object of a component) with its children, woken at
        /// scene root; references inside the copied hierarchy point to the copies.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            // Anything that is neither a game object nor a component, such as a ScriptableObject,
            // throws NotSupportedException here, while Unity copies those too.
            return (T)Cloner.Clone(original);
        }

        /// <summary>Destroyed at the end of the frame, as Unity does.</summary>
        public static void Destroy(Object obj)
        {
            if (Alive(obj) && !Engine.destroyQueue.Contains(obj)) Engine.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.go;
            // Here a child marks its whole root as kept, while Unity keeps only root objects and
            // just warns when given a child.
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        /// <summary>A component of type T on an active game object, or null.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        /// <summary>The components of type T on active game objects, in the order the objects were made.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are gathered, so FindObjectsOfType<GameObject>() gives an empty
            // array here, unlike Unity, which returns the active game objects.
            var found = new List<T>();
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                found.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal bool active = true;
        [NonSerialized] internal bool keepOnLoad;
        public int layer;
        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in its tag
        /// list.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }

        /// <summary>Passing typeof(RectTransform) makes a UI object, as in Unity.</summary>
        public GameObject(string name, params Type[] components)
        {
            objName = name;
            Engine.objects.Add(this);
            Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            foreach (Type t in components)
            {
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
            }
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !active) return false;
                Transform p = transform.parentT;
                return p == null || p.go.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            active = value;
            Engine.Refresh(transform);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
            if (c is Collider2D collider) Physics2D.colliders.Add(collider);
            if (c is Rigidbody2D body) Physics2D.bodies.Add(body);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                // Unity swaps the Transform for a RectTransform, keeping its place in the hierarchy.
                Transform old = transform;
                if (old is RectTransform r) return r;
                var rt = new RectTransform();
                rt.go = this;
                old.CopyTo(rt);
                components[0] = rt;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.Refresh(transform, false);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed) return t;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.go.activeInHierarchy) return;
            foreach (Component c in t.go.components)
            {
                if (c is T x && !c.destroyed) list.Add(x);
            }
            foreach (Transform child in t.children.ToArray()) Collect(child, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched here too, while Unity's GetComponentInParent without
            // includeInactive skips components on inactive objects.
            for (Transform t = transform; t != null; t = t.parentT)
            {
                T c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour && go != null) Engine.Refresh(transform, false);
            }
        }
    }

    /// <summary>Gets Awake, OnEnable, Start, Update... by reflection, as Unity sends them.</summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool live;
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.activeInHierarchy)
            {
                Debug.LogError(string.Format("Coroutine couldn't be started because the game object '{0}' is inactive!", name));
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.Stop();
        }


        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string message)
        {
            if (methods.TryGetValue((type, message), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == message && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null) break;
            }
            methods[(type, message)] = found;
            return found;
        }

        internal bool Has(string message) { return Find(GetType(), message) != null; }

        /// <summary>Sends a message; an exception is logged and the game goes on, as in Unity.</summary>
        internal void Send(string message, object arg = null)
        {
            MethodInfo m = Find(GetType(), message);
            if (m == null) return;
            try
            {
                object result = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator routine && go.activeInHierarchy) Coroutine.Start(this, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }

    public class ScriptableObject : Object
    {
    }

    /// <summary>Copies objects the way Instantiate does: serialized fields only, references into the
    /// copied hierarchy remapped.</summary>
    internal static class Cloner
    {
        static readonly Assembly stubs = typeof(Object).Assembly;

        internal static Object Clone(Object original)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.go;
            if (source == null) throw new NotSupportedException("Instantiate of " + original.GetType().Name);

            var map = new Dictionary<Object, Object>();
            GameObject copy = Build(source, null, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            }
            copy.objName = source.objName + "(Clone)";
            copy.transform.localPos = source.transform.position;
            copy.transform.localEuler = source.transform.eulerAngles;
            copy.active = source.active;
            Engine.Refresh(copy.transform);
            return map[original];
        }

        static GameObject Build(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.objName);
            go.active = parent != null && source.active;
            go.layer = source.layer;
            go.tag = source.tag;
            if (source.transform is RectTransform) go.AddComponent(typeof(RectTransform));
            map[source] = go;
            map[source.transform] = go.transform;
            for (int i = 1; i < source.components.Count; i++)
            {
                Component c = source.components[i];
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(cc);
                map[c] = cc;
            }
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Transform child in source.transform.children) Build(child.go, go.transform, map);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (Serialized(f, t.Assembly == stubs)) f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        /// <summary>Unity's rule for game scripts (public or [SerializeField], not [NonSerialized]); the
        /// stand-ins' own types copy all their state that is not [NonSerialized].</summary>
        internal static bool Serialized(FieldInfo f, bool all)
        {
            if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || f.IsLiteral) return false;
            if (all) return true;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            Type ft = f.FieldType;
            return IsSerializableType(ft) || (ft.IsArray && IsSerializableType(ft.GetElementType()))
                || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(ft.GetGenericArguments()[0]));
        }

        static bool IsSerializableType(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (!t.IsArray && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A field holding a [Serializable] class that is null stays null in the copy,
                // while Unity's serializer gives the clone a new instance.
                case null: return null;
                case string _: return value;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case Delegate d:
                    // A listener on an object inside the copy is moved to the copy.
                    if (d.Target is Object target && map.TryGetValue(target, out Object newTarget) && d.GetInvocationList().Length == 1)
                        return Delegate.CreateDelegate(d.GetType(), newTarget, d.Method);
                    return d;
            }
            Type t = value.GetType();
            if (t.IsValueType) return value;
            if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (object item in list) l.Add(CopyValue(item, map));
                return l;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object copy = Activator.CreateInstance(t, true);
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                {
                    foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsLiteral) f.SetValue(copy, CopyValue(f.GetValue(value), map));
                    }
                }
                return copy;
            }
            return value;
        }
    }
}
