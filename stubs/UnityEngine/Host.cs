// Stands in for Unity's engine: the player's frame loop, time and input, which the example and the
// tests drive in place of the Unity player. Not Unity's code.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The scene and its frame loop. Prefabs are kept out of the scene: nothing finds, starts or
    /// updates them.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<KeyValuePair<GameObject, float>> destroys = new List<KeyValuePair<GameObject, float>>();
        internal static readonly List<KeyValuePair<MonoBehaviour, IEnumerator>> routines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
        private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        internal static float time;

        public static void NewScene()
        {
            scene.Clear();
            destroys.Clear();
            routines.Clear();
            started.Clear();
            time = 0f;
            Input.pressed = false;
        }

        public static GameObject Prefab(GameObject prefab)
        {
            scene.Remove(prefab);
            foreach (Transform child in prefab.transform)
            {
                Prefab(child.gameObject);
            }
            return prefab;
        }

        /// <summary>
        /// Presses the mouse button for the next frame.
        /// </summary>
        public static void Tap()
        {
            Input.pressed = true;
        }

        /// <summary>
        /// Each frame: Start once for new scripts, FixedUpdate, Update, then the coroutines that
        /// were waiting before the frame began, then the destroys that are due.
        /// </summary>
        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                time += Time.deltaTime;
                List<KeyValuePair<MonoBehaviour, IEnumerator>> waiting = routines.ToList();
                foreach (MonoBehaviour behaviour in Behaviours().Where(b => started.Add(b)))
                {
                    Call(behaviour, "Start");
                }
                foreach (string message in new[] { "FixedUpdate", "Update" })
                {
                    foreach (MonoBehaviour behaviour in Behaviours().Where(started.Contains))
                    {
                        Call(behaviour, message);
                    }
                }
                foreach (KeyValuePair<MonoBehaviour, IEnumerator> routine in waiting)
                {
                    if (!routine.Key || !routine.Value.MoveNext())
                    {
                        routines.Remove(routine);
                    }
                }
                Input.pressed = false;
                foreach (KeyValuePair<GameObject, float> due in destroys.Where(d => d.Value <= time).ToList())
                {
                    destroys.Remove(due);
                    Remove(due.Key);
                }
            }
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return scene.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        }

        private static void Remove(GameObject obj)
        {
            obj.destroyed = true;
            scene.Remove(obj);
            obj.transform.parent = null;
            foreach (Transform child in obj.transform.Cast<Transform>().ToList())
            {
                Remove(child.gameObject);
            }
        }

        internal static void Call(MonoBehaviour behaviour, string methodName, object value = null)
        {
            MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { value });
        }
    }

    public static class Time
    {
        /// <summary>
        /// The host's frames are all this long.
        /// </summary>
        public static float deltaTime => 0.02f;
    }

    public static class Input
    {
        internal static bool pressed;

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && pressed;
        }
    }
}
