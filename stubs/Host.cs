// The host's side of the stand-in for Unity, not part of Unity: scene builders registered by name,
// frames of game time stepped with no real waiting, and the mouse at a world point.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> unstarted = new List<MonoBehaviour>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, float due)> waiting = new List<(MonoBehaviour, IEnumerator, float)>();
        static List<GameObject> underMouse = new List<GameObject>();
        static Vector3? mouse;
        static float time;

        public static string Scene { get; private set; }
        public static IEnumerable<GameObject> Objects => objects;

        public static void Register(string sceneName, Action build)
        {
            builders[sceneName] = build;
        }

        /// <summary>Takes every object of the current scene out, then builds the named scene.</summary>
        internal static void Load(string sceneName)
        {
            Action build = builders[sceneName];
            objects.ForEach(o => o.inScene = false);
            objects.Clear();
            waiting.Clear();
            underMouse.Clear();
            Scene = sceneName;
            build();
        }

        /// <summary>Takes a built object out of the scene, to be copied by Instantiate.</summary>
        public static GameObject Prefab(GameObject gameObject)
        {
            Remove(gameObject);
            return gameObject;
        }

        internal static void Add(GameObject gameObject)
        {
            gameObject.inScene = true;
            objects.Add(gameObject);
        }

        internal static void Remove(GameObject gameObject)
        {
            if (gameObject.inScene)
            {
                gameObject.inScene = false;
                objects.Remove(gameObject);
                gameObject.transform.children.ForEach(child => Remove(child.gameObject));
            }
        }

        internal static void AwaitStart(MonoBehaviour behaviour)
        {
            unstarted.Add(behaviour);
        }

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                waiting.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
            }
        }

        /// <summary>Lets the given game time pass.</summary>
        public static void Step(float seconds)
        {
            RunUntil(time + seconds);
        }

        /// <summary>Lets game time pass until no coroutine waits.</summary>
        public static void Settle()
        {
            RunUntil(time);
            while (waiting.Count > 0)
            {
                RunUntil(waiting.Min(w => w.due));
            }
        }

        /// <summary>
        /// Each frame runs Start on the active objects' new behaviours, sends the mouse's enter and
        /// exit, then resumes the coroutines whose wait is over; the coroutines of a removed object
        /// stop.
        /// </summary>
        static void RunUntil(float end)
        {
            while (true)
            {
                StartAll();
                MoveMouse(mouse);
                if (waiting.Count == 0 || waiting.Min(w => w.due) > end)
                {
                    break;
                }
                time = waiting.Min(w => w.due);
                foreach (var entry in waiting.Where(w => w.due <= time).ToList())
                {
                    waiting.Remove(entry);
                    if (entry.owner.gameObject.inScene)
                    {
                        Resume(entry.owner, entry.routine);
                    }
                }
            }
            time = end;
        }

        static void StartAll()
        {
            for (List<MonoBehaviour> ready; (ready = unstarted.FindAll(b => b.gameObject.inScene && b.gameObject.activeSelf)).Count > 0;)
            {
                unstarted.RemoveAll(b => !b.gameObject.inScene || ready.Contains(b));
                ready.ForEach(b => Call(b, "Start"));
            }
        }

        /// <summary>The shown sprites that hold the point.</summary>
        public static List<SpriteRenderer> Drawn(Vector3 point)
        {
            return objects.Where(o => o.activeSelf).Select(o => o.GetComponent<SpriteRenderer>())
                .Where(r => r != null && r.enabled && r.sprite != null && r.bounds.Contains(point)).ToList();
        }

        public static void Click(Vector3 point)
        {
            Drawn(point).ForEach(r => Send(r.gameObject, "OnMouseDown"));
        }

        /// <summary>Sends OnMouseExit to the objects the mouse left, OnMouseEnter to those it reached.</summary>
        public static void MoveMouse(Vector3? point)
        {
            mouse = point;
            List<GameObject> under = point == null ? new List<GameObject>() : Drawn(point.Value).Select(r => r.gameObject).ToList();
            underMouse.Except(under).ToList().ForEach(o => Send(o, "OnMouseExit"));
            under.Except(underMouse).ToList().ForEach(o => Send(o, "OnMouseEnter"));
            underMouse = under;
        }

        static void Send(GameObject gameObject, string handler)
        {
            gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(b => Call(b, handler));
        }

        /// <summary>Calls the handler, public or private, on a behaviour of an object in the scene.</summary>
        static void Call(MonoBehaviour behaviour, string handler)
        {
            if (behaviour.gameObject.inScene)
            {
                behaviour.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
            }
        }
    }
}
