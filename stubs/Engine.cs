// Stand-in for the Unity engine's object model and player loop (UnityEngine.Object, GameObject,
// components, Transform, MonoBehaviour messages and coroutines, scene loading). Plain: nothing is
// drawn. Only the members that the game's scripts and the player call.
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
        string _name = "";
        public virtual string name { get { return _name; } set { _name = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        internal void CheckAlive()
        {
            if (destroyed) throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) Engine.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go) go.transform.Root().gameObject.persistent = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        /// <summary>Copies the whole hierarchy with its components; references inside it point at the copies.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            bool building = Engine.building;
            Engine.building = true;
            GameObject copy = Engine.CloneTree(source, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) Engine.CopyFields(c, (Component)pair.Value, map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            Engine.building = building;
            Engine.Wake(copy);
            return (T)map[original];
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class ScriptableObject : Object { }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool persistent;
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        internal Transform _transform;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.objects.Add(this);
            _transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get { CheckAlive(); return _transform; } }
        public GameObject gameObject { get { return this; } }

        public bool activeInHierarchy
        {
            get { return activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            CheckAlive();
            if (activeSelf == value) return;
            activeSelf = value;
            if (value) Engine.Wake(this);
            else Engine.StopCoroutinesIn(this);
        }

        internal Component Attach(Component c)
        {
            c._gameObject = this;
            components.Add(c);
            return c;
        }

        public Component AddComponent(Type type)
        {
            Component c = Attach((Component)Activator.CreateInstance(type, true));
            Engine.Wake(this);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public T GetComponent<T>()
        {
            CheckAlive();
            foreach (Component c in components)
                if (c is T t && !c.destroyed) return t;
            return default(T);
        }

        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

        /// <summary>Active objects only, this one first, then its children depth first.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            if (!activeInHierarchy) return found.ToArray();
            foreach (Component c in components)
                if (c is T t && !c.destroyed) found.Add(t);
            foreach (Transform child in _transform)
                found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return found.ToArray();
        }

        /// <summary>Active objects only.</summary>
        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(o => !o.destroyed && o.name == name && o.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject { get { CheckAlive(); return _gameObject; } }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }
        public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, and no OnEnable or OnDisable is ever sent; in Unity, enabled is a
        /// property, and changing it, like activating the object, sends those messages.
        /// </summary>
        public bool enabled = true;
        public bool isActiveAndEnabled { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        internal float resumeAt;
        internal int lastFrame;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>Runs the coroutine at once up to its first yield.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The owner's state is not checked: Unity refuses to start a coroutine on an inactive
            // object and logs an error, while this stub runs it anyway.
            var co = new Coroutine { routine = routine, owner = this };
            if (Engine.Step(co)) Engine.coroutines.Add(co);
            return co;
        }

        public void StopCoroutine(Coroutine co)
        {
            if (co != null) co.done = true;
        }

        internal void Send(string message)
        {
            MethodInfo m = Engine.FindMessage(GetType(), message);
            if (m != null) Engine.Guard(() => m.Invoke(this, null));
        }
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get { return _parent; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
        internal Transform Root() { return _parent == null ? this : _parent.Root(); }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Quaternion rotation { get { return _parent == null ? localRotation : _parent.rotation * localRotation; } }
        public Vector3 lossyScale { get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); } }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        Vector3 TransformPoint(Vector3 p)
        {
            return position + rotation * Vector3.Scale(lossyScale, p);
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            return Divide(Quaternion.Inverse(rotation) * (p - position), lossyScale);
        }

        internal Vector3 InverseTransformVector(Vector3 v)
        {
            return Divide(Quaternion.Inverse(rotation) * v, lossyScale);
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                localRotation = p == null ? rot : Quaternion.Inverse(p.rotation) * rot;
                localScale = p == null ? scale : Divide(scale, p.lossyScale);
            }
            if (gameObject.activeInHierarchy) Engine.Wake(gameObject);
            else Engine.StopCoroutinesIn(gameObject);
        }

        public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

        public void LookAt(Vector3 worldPosition)
        {
            Quaternion world = Quaternion.LookRotation(worldPosition - position, Vector3.up);
            localRotation = _parent == null ? world : Quaternion.Inverse(_parent.rotation) * world;
        }
    }

    /// <summary>
    /// Adds nothing to Transform; Unity's RectTransform has anchors, pivot and size, none of which
    /// exist here.
    /// </summary>
    public class RectTransform : Transform { }

    [AttributeUsage(AttributeTargets.Field)]
    public abstract class PropertyAttribute : Attribute { }

    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header) { }
    }

    /// <summary>
    /// Never read by this stub, so AddComponent adds no required components; Unity adds them
    /// automatically.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }

    /// <summary>
    /// The player loop: the player loads scenes and runs frames through it.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static bool building;
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static int pendingScene = -1;
        static bool inFrame;
        static int frameCount;

        /// <summary>The live components of a type, in the order their objects were made.</summary>
        public static List<T> All<T>() where T : Component
        {
            return objects.Where(o => !o.destroyed).SelectMany(o => o.components.OfType<T>()).Where(c => !c.destroyed).ToList();
        }

        /// <summary>Registers the builder of scene <paramref name="index"/>.</summary>
        public static void RegisterScene(int index, Action build) { scenes[index] = build; }

        /// <summary>Destroys every object, kept ones too, and clears the frame state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects) Kill(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            pendingScene = -1;
            Time.time = 0;
            Input.Clear();
        }

        internal static void LoadScene(int index)
        {
            pendingScene = index;
            // Outside a frame the scene is built at once; Unity completes a LoadScene call only in
            // the next frame.
            if (!inFrame) LoadPending();
        }

        static void LoadPending()
        {
            int index = pendingScene;
            pendingScene = -1;
            foreach (Object o in destroyQueue.ToList()) Kill(o);
            destroyQueue.Clear();
            foreach (GameObject go in objects.Where(o => !o.destroyed && o.transform.Root().gameObject.persistent == false).ToList())
                Kill(go);
            objects.RemoveAll(o => o.destroyed);
            building = true;
            int first = objects.Count;
            try { scenes[index](); }
            finally { building = false; }
            foreach (GameObject go in objects.Skip(first).Where(o => o.transform.parent == null).ToList())
                Wake(go);
        }

        /// <summary>One frame: Start, Update, coroutines, OnGUI, then destruction and scene loads.</summary>
        public static void Frame()
        {
            inFrame = true;
            frameCount++;
            Time.time += Time.deltaTime;
            MonoBehaviour next;
            while ((next = behaviours.FirstOrDefault(b => !b.started && b.isActiveAndEnabled)) != null)
            {
                next.started = true;
                next.Send("Start");
            }
            // Sends no FixedUpdate or LateUpdate, and OnGUI only once a frame; Unity runs
            // FixedUpdate at its own step, LateUpdate after Update, and OnGUI once per event,
            // several times a frame.
            foreach (MonoBehaviour b in behaviours.ToList())
                if (b.started && b.isActiveAndEnabled) b.Send("Update");
            foreach (Coroutine co in coroutines.ToList())
                if (!co.done && co.lastFrame < frameCount && Time.time >= co.resumeAt && !Step(co)) co.done = true;
            coroutines.RemoveAll(co => co.done);
            GUI.texts.Clear();
            foreach (MonoBehaviour b in behaviours.ToList())
                if (b.isActiveAndEnabled) b.Send("OnGUI");
            foreach (Object o in destroyQueue.ToList()) Kill(o);
            destroyQueue.Clear();
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            Input.EndFrame();
            inFrame = false;
            if (pendingScene >= 0) LoadPending();
        }

        /// <summary>
        /// No OnDestroy message is sent, unlike Unity, which calls it on each MonoBehaviour that is
        /// destroyed.
        /// </summary>
        static void Kill(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform) Kill(child.gameObject);
                StopCoroutinesIn(go);
                foreach (Component c in go.components) c.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (o is Component c)
            {
                c._gameObject.components.Remove(c);
                if (c is MonoBehaviour mb) coroutines.ForEach(co => co.done |= co.owner == mb);
            }
            o.destroyed = true;
        }

        /// <summary>Awake for each behaviour of an object that is first active in the hierarchy.</summary>
        internal static void Wake(GameObject go)
        {
            if (building || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed)
                {
                    mb.awoken = true;
                    behaviours.Add(mb);
                    mb.Send("Awake");
                }
            }
            foreach (Transform child in go.transform) Wake(child.gameObject);
        }

        internal static void StopCoroutinesIn(GameObject go)
        {
            foreach (Coroutine co in coroutines)
                if (co.owner._gameObject == go || IsChild(co.owner._gameObject._transform, go._transform)) co.done = true;
        }

        static bool IsChild(Transform t, Transform root)
        {
            return t.parent != null && (t.parent == root || IsChild(t.parent, root));
        }

        /// <summary>Resumes a coroutine; false when it has ended.</summary>
        internal static bool Step(Coroutine co)
        {
            if (co.done || co.owner.destroyed) return false;
            co.lastFrame = frameCount;
            bool more = false;
            Guard(() => more = co.routine.MoveNext());
            if (!more || co.done) return false;
            var wait = co.routine.Current as WaitForSeconds;
            // Only WaitForSeconds delays a coroutine. Any other yielded value, another Coroutine
            // included, resumes it in the next frame, whereas Unity waits for a yielded Coroutine
            // to finish.
            co.resumeAt = wait == null ? 0 : Time.time + wait.seconds;
            return true;
        }

        /// <summary>Like the engine, an exception in a script is logged and the frame goes on.</summary>
        public static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace?.Split('\n').FirstOrDefault(l => !l.Contains(" UnityEngine.")));
            }
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (!messages.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, name)] = m;
            }
            return m;
        }

        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.tag = source.tag;
            copy.layer = source.layer;
            if (!source.activeSelf) copy.SetActive(false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
                if (!(c is Transform)) map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in source.transform)
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        /// <summary>Public fields, and every field of the engine's own components.</summary>
        internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // Copies every public field of the game's scripts and no private ones. Unity copies
            // only what it serializes: that takes in private fields marked SerializeField and
            // leaves out types such as Dictionary, which here stay shared with the original.
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic || t.Assembly == typeof(Engine).Assembly)
                        f.SetValue(to, Remap(f.GetValue(from), map));
            }
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (value is Array a)
            {
                Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) arr.SetValue(Remap(a.GetValue(i), map), i);
                return arr;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copyList = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copyList.Add(Remap(item, map));
                return copyList;
            }
            return value;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Destroys what was given to Destroy and the scene's objects but the kept ones, then builds scene <paramref name="sceneBuildIndex"/>.</summary>
        public static void LoadScene(int sceneBuildIndex) { Engine.LoadScene(sceneBuildIndex); }
    }
}
