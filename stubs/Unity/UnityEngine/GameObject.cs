// Stand-in for Unity's GameObject: components, active state, tags, layers and lookup by name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle;
        readonly HashSet<Type> adding = new HashSet<Type>();
        [SerializeField] bool m_IsActive = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            var t = new Transform();
            t.gameObject = this;
            components.Add(t);
            if (register)
            {
                sceneHandle = SceneManager.GetActiveScene().handle;
                FrameRunner.AddRoot(this);
            }
        }

        public GameObject gameObject => this;

        public Transform transform => (Transform)components[0];

        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is accepted here, while Unity reports an error unless the layer is in the range
        /// 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public Scene scene => SceneManager.SceneOf(transform.root.gameObject.sceneHandle);

        public bool activeSelf => m_IsActive;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !m_IsActive)
                {
                    return false;
                }
                Transform parent = transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_IsActive == value || destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_IsActive = value;
            if (was != activeInHierarchy)
            {
                FrameRunner.PropagateActive(this, !was);
            }
        }

        internal void SetActiveRaw(bool value)
        {
            m_IsActive = value;
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds the component after the ones its RequireComponent attributes name (a cycle of requirements adds each once).</summary>
        public Component AddComponent(Type componentType)
        {
            adding.Add(componentType);
            try
            {
                foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    {
                        if (needed != null && !adding.Contains(needed) && GetComponent(needed) == null)
                        {
                            AddComponent(needed);
                        }
                    }
                }
            }
            finally
            {
                adding.Remove(componentType);
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return componentType == typeof(RectTransform) ? transform.ToRectTransform() : transform;
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            Cloner.SetDefaults(component);
            component.gameObject = this;
            components.Add(component);
            FrameRunner.Register(component);
            if (activeInHierarchy)
            {
                FrameRunner.Activate(component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return new T[0];
            }
            return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    found.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return found.ToArray();
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInParent<T>(includeInactive));
        }

        /// <summary>This object and every descendant, depth first; inactive branches only when asked.</summary>
        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (destroyed || !includeInactive && !m_IsActive)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in transform.children.ToArray())
            {
                foreach (GameObject go in child.gameObject.SelfAndDescendants(includeInactive))
                {
                    yield return go;
                }
            }
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject root in FrameRunner.Roots())
            {
                if (name.Contains('/'))
                {
                    string path = name.TrimStart('/');
                    int slash = path.IndexOf('/');
                    if (root.activeInHierarchy && root.name == path.Substring(0, slash))
                    {
                        Transform t = root.transform.Find(path.Substring(slash + 1));
                        if (t != null && t.gameObject.activeInHierarchy)
                        {
                            return t.gameObject;
                        }
                    }
                    continue;
                }
                GameObject found = root.SelfAndDescendants(false).FirstOrDefault(g => g.name == name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
