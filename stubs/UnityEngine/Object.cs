// Stands in for Unity's engine: objects, components and the scene, with only the members that the
// game's scripts, the example and the tests call. Not Unity's code; no physics or rendering.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// False for null and for a destroyed object, as `if (ball)` expects.
        /// </summary>
        public static implicit operator bool(Object obj)
        {
            return obj is not null && obj.Alive;
        }

        internal virtual bool Alive => true;

        /// <summary>
        /// Copies the whole hierarchy into the scene; references into the copied hierarchy point at
        /// the copy's own objects, all others are kept.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, parent, copies);
            foreach (Component component in copies.Values.OfType<Component>())
            {
                for (System.Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object value && copies.TryGetValue(value, out Object own))
                        {
                            field.SetValue(component, own);
                        }
                    }
                }
            }
            copy.transform.position = position;
            return copy;
        }

        private static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(original.name);
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                Component own = (Component)component.MemberwiseClone();
                copy.components.Add(own);
                copies[component] = own;
            }
            foreach (Transform child in original.transform)
            {
                Copy(child.gameObject, copy.transform, copies);
            }
            return copy;
        }

        /// <summary>
        /// Removes the object and its children once t seconds have passed, at the end of that frame.
        /// </summary>
        public static void Destroy(GameObject obj, float t = 0f)
        {
            Host.destroys.Add(new KeyValuePair<GameObject, float>(obj, Host.time + t));
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Host.scene.SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Host.scene.Add(this);
        }

        internal override bool Alive => !destroyed;

        public GameObject gameObject => this;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Calls the named method, private ones too, on every script of this object.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                Host.Call(behaviour, methodName, value);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        internal override bool Alive => gameObject.Alive;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs to the first yield now; each yield resumes in the next frame, after Update.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                Host.routines.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(this, routine));
            }
        }

        /// <summary>
        /// Nothing is ever invoked with a delay in this stand-in, so there is nothing to cancel.
        /// </summary>
        public void CancelInvoke()
        {
        }
    }

    /// <summary>
    /// A child follows its parent's moves: position is the parent's position plus the local offset;
    /// rotation and scale are not inherited.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        /// <summary>
        /// Setting it keeps the world position.
        /// </summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// Walks the live children by index, as the engine does: a child unparented inside the loop
        /// moves the next one into its place, and that one is skipped.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
            {
                yield return children[i];
            }
        }
    }
}
