// Stand-in for Unity's object model: Object (with Unity's null for destroyed objects), GameObject,
// Component, Behaviour, MonoBehaviour and coroutine handles. The lifecycle itself runs in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Marks stand-in bookkeeping that Instantiate must not copy.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class NotCopiedAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        static int nextInstanceId;

        [NotCopied] internal bool destroyed;
        [NotCopied] internal readonly int instanceId = ++nextInstanceId;
        [NotCopied] string m_Name = "";

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.destroyed;
            bool yNull = ReferenceEquals(y, null) || y.destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return exists != null; }
        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }
        public override int GetHashCode() { return instanceId; }
        /// <summary>
        /// Gives the name alone; Unity's ToString adds the type in parentheses, as in "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name; }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Engine.Instantiate(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Engine.Instantiate(original, position, rotation);
        }

        /// <summary>The object is gone at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null)) Engine.QueueDestroy(obj);
        }

        /// <summary>Every live component of type T on an active object in the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return Engine.FindObjectsOfType<T>();
        }

        /// <summary>Instantiate of an asset (Mesh, Material) copies it.</summary>
        internal virtual Object CloneAsset() { throw new NotSupportedException("Instantiate of " + GetType().Name); }
    }

    public sealed class GameObject : Object
    {
        [NotCopied] internal readonly List<Component> components = new List<Component>();
        [NotCopied] readonly Transform m_Transform;
        [NotCopied] bool m_Active = true;
        [NotCopied] internal bool isPrefab;
        [NotCopied] internal int sceneHandle;

        /// <summary>
        /// This is a plain field that takes any int. Unity's layer accepts only 0 to 31 and reports
        /// an error otherwise.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Engine.RegisterGameObject(this);
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            components.Add(m_Transform);
        }

        public Transform transform { get { return m_Transform; } }
        public bool activeSelf { get { return m_Active; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = m_Transform; t != null; t = t.parent)
                    if (!t.gameObject.m_Active) return false;
                return true;
            }
        }

        internal bool Prefab
        {
            get
            {
                Transform t = m_Transform;
                while (t.parent != null) t = t.parent;
                return t.gameObject.isPrefab;
            }
        }

        /// <summary>
        /// Deactivating only clears the flag and sends nothing, whereas Unity calls OnDisable on
        /// the object's scripts.
        /// </summary>
        public void SetActive(bool value)
        {
            bool was = m_Active;
            m_Active = value;
            if (value && !was) Engine.OnActivated(this);
        }

        internal void SetActiveSilently(bool value) { m_Active = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            components.Add(c);
            Engine.RegisterComponent(c);
            return c;
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < components.Count; i++)
                if (components[i] is T t && !components[i].destroyed) return t;
            return default(T);
        }

        /// <summary>The first active GameObject of that name in the scene, or null.</summary>
        public static GameObject Find(string name) { return Engine.Find(name); }
    }

    public class Component : Object
    {
        [NotCopied] internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }

        internal override string GetName() { return m_GameObject.name; }
        internal override void SetName(string value) { m_GameObject.name = value; }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        /// <summary>
        /// Setting this only stores the flag. In Unity, changing it on an active object calls the
        /// script's OnEnable or OnDisable.
        /// </summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NotCopied] internal Engine.Messages messages;
        [NotCopied] internal bool awoken;
        [NotCopied] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal Coroutine waitingOn;
        internal Coroutine waitingParent;
        internal int resumeFrame;
        internal float resumeTime;
    }
}
