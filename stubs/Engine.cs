// Stand-in for the Unity engine: the player loop. The host registers a builder for each scene
// and calls Frame once a frame; Reset gives a clean engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>
        /// Returns nothing, where Unity's returns a Coroutine that can be yielded or passed to
        /// StopCoroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.StartCoroutine(this, routine);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.Invoke(this, methodName, time);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.CancelInvoke(this, methodName);
        }

        internal override void Awaken()
        {
            Engine.Send(this, "Awake");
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

    public static class Engine
    {
        private class Pending
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public string method;
            public int frame;
            public double due;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Pending> routines = new List<Pending>();
        private static readonly List<Pending> invokes = new List<Pending>();
        private static readonly List<GameObject> destroyQueue = new List<GameObject>();
        private static bool building;
        private static string pendingScene;
        private static double clock;
        private static int frameCount;

        /// <summary>
        /// The scenes in the build: each builder creates its scene's objects.
        /// </summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

        internal static string activeScene = "";

        /// <summary>
        /// Runs one frame and returns true when it loaded a scene.
        /// </summary>
        public static bool Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            clock += deltaTime;
            frameCount++;

            MonoBehaviour[] behaviours = Live<MonoBehaviour>();

            // MonoBehaviour has no enabled flag here, so Start and Update run for every awoken
            // script on an active object; Unity skips disabled scripts.
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started && b.gameObject.activeInHierarchy))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }

            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.started && b.gameObject.activeInHierarchy))
            {
                Send(behaviour, "Update");
            }

            foreach (Pending routine in Due(routines))
            {
                Step(routine);
            }

            foreach (Pending invoke in Due(invokes))
            {
                invokes.Remove(invoke);
                Send(invoke.owner, invoke.method);
            }

            foreach (AudioSource source in Live<AudioSource>())
            {
                source.Advance(deltaTime);
            }

            foreach (Video.VideoPlayer player in Live<Video.VideoPlayer>())
            {
                player.Advance(deltaTime);
            }

            DestroyQueued();

            if (pendingScene == null)
            {
                return false;
            }

            LoadNow();
            return true;
        }

        public static void Reset()
        {
            foreach (GameObject gameObject in objects.ToArray())
            {
                DestroyNow(gameObject);
            }

            routines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            pendingScene = null;
            activeScene = "";
            clock = 0;
            frameCount = 0;
            Screen.SetResolution(1920, 1080, false);
            PlayerPrefs.Unload();
        }

        internal static void LoadScene(string sceneName)
        {
            if (!Scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }

            pendingScene = sceneName;
        }

        private static void LoadNow()
        {
            string sceneName = pendingScene;
            pendingScene = null;

            foreach (GameObject gameObject in objects.Where(o => o.transform.parent == null && !o.keptOnLoad).ToArray())
            {
                DestroyNow(gameObject);
            }

            activeScene = sceneName;
            int first = objects.Count;

            // Fields are filled before anything wakes, as when a scene is read from disk.
            building = true;
            Scenes[sceneName]();
            building = false;

            foreach (GameObject gameObject in objects.Skip(first).ToArray())
            {
                Wake(gameObject);
            }

            DestroyQueued();
        }

        internal static void Wake(GameObject gameObject)
        {
            if (building || !gameObject.activeInHierarchy)
            {
                return;
            }

            foreach (Component component in gameObject.components.ToArray())
            {
                if (!component.awoken)
                {
                    component.awoken = true;
                    component.Awaken();
                }
            }

            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                Wake(child.gameObject);
            }
        }

        internal static void Destroy(GameObject gameObject)
        {
            destroyQueue.Add(gameObject);
        }

        private static void DestroyQueued()
        {
            foreach (GameObject gameObject in destroyQueue.ToArray())
            {
                DestroyNow(gameObject);
            }

            destroyQueue.Clear();
        }

        private static void DestroyNow(GameObject gameObject)
        {
            if (gameObject.destroyed)
            {
                return;
            }

            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                DestroyNow(child.gameObject);
            }

            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().Where(b => b.awoken))
            {
                Send(behaviour, "OnDestroy");
                routines.RemoveAll(r => r.owner == behaviour);
                invokes.RemoveAll(i => i.owner == behaviour);
            }

            foreach (Component component in gameObject.components)
            {
                component.destroyed = true;
            }

            gameObject.destroyed = true;
            objects.Remove(gameObject);
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Pending pending = new Pending { owner = owner, routine = routine };
            routines.Add(pending);
            Step(pending);
        }

        // Runs a coroutine up to its next yield: null waits a frame, WaitForSeconds its time.
        private static void Step(Pending pending)
        {
            if (!pending.routine.MoveNext())
            {
                routines.Remove(pending);
                return;
            }

            // Only WaitForSeconds is told apart; any other yielded value waits one frame, whereas
            // in Unity a WaitUntil waits for its condition.
            WaitForSeconds wait = pending.routine.Current as WaitForSeconds;
            pending.frame = frameCount + 1;
            pending.due = clock + (wait == null ? 0 : wait.seconds);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time)
        {
            invokes.Add(new Pending { owner = owner, method = method, frame = frameCount + 1, due = clock + time });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == owner && i.method == method);
        }

        // What is due now, taken before any of it runs; each is checked again as it comes up, since
        // running one can end another.
        private static IEnumerable<Pending> Due(List<Pending> list)
        {
            return list.Where(p => frameCount >= p.frame && clock >= p.due).ToArray().Where(list.Contains);
        }

        private static T[] Live<T>() where T : Component
        {
            return Object.FindObjectsByType<T>(FindObjectsInactive.Exclude).Where(c => c.awoken).ToArray();
        }

        // Calls a script's own message, such as its private Awake or Update, when it has one.
        internal static void Send(MonoBehaviour behaviour, string method)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            // A Start that returns IEnumerator is called but its enumerator is dropped, where
            // Unity runs such a Start as a coroutine.
            info?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
