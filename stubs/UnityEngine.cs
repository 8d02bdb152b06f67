// A plain stand-in for the Unity engine, not Unity itself: only the members that the game's scripts,
// the example and the tests call, each doing the real work. The host's side is in Host.cs.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Copies the object with its children. References between the copied parts point at the
        /// copy's own parts.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copies = new Dictionary<Object, Object>();
            GameObject copy = original.CopyInto(copies);
            foreach (Component component in copies.Values.OfType<Component>())
            {
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.GetValue(component) is Object part && copies.TryGetValue(part, out Object own))
                    {
                        field.SetValue(component, own);
                    }
                }
            }
            // The rotation argument is not used here; Unity's Instantiate also sets the copy's
            // rotation.
            copy.transform.position = position;
            return copy;
        }

        /// <summary>
        /// Here a GameObject leaves the scene at once and any other object is ignored. Unity's
        /// Destroy also removes a component or asset, and it delays the removal until the end of
        /// the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                Host.Remove(gameObject);
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            // Only each object's own activeSelf is checked here; Unity's FindObjectOfType also
            // skips objects whose parent is inactive.
            return Host.Objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Host.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            // Only the flag changes here, so the children of a hidden object are still drawn and
            // clicked. Unity's SetActive also hides the children and calls OnEnable or OnDisable.
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return Attach(new T());
        }

        T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Host.AwaitStart(behaviour);
            }
            return component;
        }

        internal GameObject CopyInto(Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(name) { activeSelf = activeSelf };
            copies[this] = copy;
            copies[transform] = copy.transform;
            foreach (Component component in components.Where(c => c != transform))
            {
                copies[component] = copy.Attach(component.Copy());
            }
            foreach (Transform child in transform.children)
            {
                Transform childCopy = child.gameObject.CopyInto(copies).transform;
                childCopy.parent = copy.transform;
                childCopy.localPosition = child.localPosition;
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal Component Copy()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>Runs the routine to its first yield now, and the rest as its waits end.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Host.Resume(this, routine);
        }
    }

    /// <summary>A position kept relative to the parent, so that children move with it.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPosition;
        Transform parentTransform;

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            // The parent's rotation and scale are ignored here; Unity's Transform applies them
            // when it converts between world and local positions.
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        /// <summary>Setting the parent keeps the world position.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; }
        public Vector3 size { get; }

        public bool Contains(Vector3 point)
        {
            return Mathf.Abs(point.x - center.x) <= size.x / 2 && Mathf.Abs(point.y - center.y) <= size.y / 2
                && Mathf.Abs(point.z - center.z) <= size.z / 2;
        }
    }

    /// <summary>A blank placeholder picture: a name and a size in world units.</summary>
    public class Sprite : Object
    {
        public Sprite(string name, float width, float height)
        {
            this.name = name;
            size = new Vector3(width, height, 0);
        }

        internal Vector3 size { get; }
    }

    public class SpriteRenderer : Component
    {
        public bool enabled { get; set; } = true;
        public Sprite sprite { get; set; }

        /// <summary>The sprite's size, centred on the object.</summary>
        public Bounds bounds => new Bounds(transform.position, sprite == null ? new Vector3() : sprite.size);
    }

    public class AudioSource : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }
    }

    /// <summary>Kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key)
        {
            return ints.TryGetValue(key, out int value) ? value : 0;
        }

        public static void SetInt(string key, int value)
        {
            ints[key] = value;
        }

        public static void DeleteAll()
        {
            ints.Clear();
        }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        /// <summary>The upper bound is left out.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return generator.Next(minInclusive, maxExclusive);
        }
    }

    public static class Mathf
    {
        public static int Abs(int value) => System.Math.Abs(value);
        public static float Abs(float value) => System.Math.Abs(value);
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.WriteLine(message);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
