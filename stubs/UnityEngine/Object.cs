// Stand-in for the Unity engine: objects, game objects, components and transforms, with only the members this project calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Keeps objects, components and transforms in plain lists: each GameObject holds its
    /// components and child transforms, and parentless ones are tracked as roots for Find.
    /// Destruction is immediate and recursive.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// Only a GameObject is destroyed here, at once and with its children, while Unity also
        /// removes components and waits until the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                go.Destroy();
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            // Only a GameObject loaded by Resources.Load can be cloned here, while Unity copies
            // any Object.
            return (T)(Object)JsonLayout.Instantiate((GameObject)(Object)original);
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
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
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal JsonLayout layout;
        bool active = true;

        public Transform transform { get; private set; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            roots.Add(this);
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable is called here, unlike Unity.
            active = value;
        }

        void Attach(Component component)
        {
            component.gameObject = this;
            component.name = name;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            Attach(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                EngineLoop.Add(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        internal Component GetComponent(Type type)
        {
            return components.Find(type.IsInstanceOfType);
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                foreach (Component component in components)
                {
                    if (component is T)
                    {
                        found.Add((T)(object)component);
                    }
                }
                foreach (Transform child in transform.children)
                {
                    found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// Calls the method of that name, with no argument or with arg, on every component that has one.
        /// </summary>
        public void SendMessage(string methodName, object arg = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component component in components.ToArray())
            {
                MethodInfo method = EngineLoop.FindMethod(component.GetType(), methodName);
                if (method != null && !destroyed)
                {
                    received = true;
                    EngineLoop.Invoke(component, method, method.GetParameters().Length == 0 ? null : new object[] { arg });
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
            }
        }

        /// <summary>
        /// A name without a slash matches only root objects here, while Unity searches the whole
        /// scene.
        /// </summary>
        public static GameObject Find(string path)
        {
            string[] names = path.Split(new char[] { '/' }, 2);
            foreach (GameObject root in roots)
            {
                if (root.name == names[0] && root.activeInHierarchy)
                {
                    Transform found = names.Length > 1 ? root.transform.Find(names[1]) : root.transform;
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
            }
            return null;
        }

        internal void Destroy()
        {
            if (destroyed)
            {
                return;
            }
            destroyed = true;
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Destroy();
            }
            foreach (Component component in components)
            {
                component.destroyed = true;
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null)
                {
                    EngineLoop.Remove(behaviour);
                }
            }
            transform.parent = null;
            roots.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform mParent;

        public Vector3 localPosition;

        public Transform parent
        {
            get { return mParent; }
            // localPosition is kept, so the world position moves, while Unity keeps the world
            // position when parent is set.
            set
            {
                if (mParent != null)
                {
                    mParent.children.Remove(this);
                }
                else
                {
                    GameObject.roots.Remove(gameObject);
                }
                mParent = value;
                if (mParent != null)
                {
                    mParent.children.Add(this);
                }
                else if (!gameObject.destroyed)
                {
                    GameObject.roots.Add(gameObject);
                }
            }
        }

        /// <summary>
        /// Only offsets are summed because there is no rotation or scale, unlike Unity's Transform.
        /// </summary>
        public Vector3 position
        {
            get { return mParent == null ? localPosition : mParent.position + localPosition; }
            set { localPosition = mParent == null ? value : value - mParent.position; }
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return point - position;
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string childName in path.Split('/'))
            {
                current = current.children.Find(child => child.gameObject.name == childName);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform FindChild(string path)
        {
            return Find(path);
        }
    }
}
