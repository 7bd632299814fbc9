// Stand-in for the Unity engine: the host's side, the few members a host program or a test uses to
// run the scene's frame loop at a fixed time step.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Host
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public int frame;
            public float at;
        }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> destroyed = new List<GameObject>();
        internal static List<Routine> routines = new List<Routine>();
        internal static List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static List<KeyCode> pressed = new List<KeyCode>();

        public static string OpenedURL { get; internal set; }
        public static bool QuitRequested { get; internal set; }

        public static IEnumerable<GameObject> Roots => objects.Where(o => o.transform.parent == null);

        public static string DataPath
        {
            get => Application.persistentDataPath;
            set
            {
                Application.persistentDataPath = value;
                PlayerPrefs.values = null;
            }
        }

        public static NetworkReachability Reachability
        {
            get => Application.internetReachability;
            set => Application.internetReachability = value;
        }

        /// <summary>
        /// An object by its path from the roots: names, or a number for a child by index.
        /// </summary>
        public static GameObject Find(string path)
        {
            string[] parts = path.Split('/');
            Transform found = Roots.LastOrDefault(o => o.name == parts[0])?.transform;
            foreach (string part in parts.Skip(1))
            {
                found = found == null ? null : int.TryParse(part, out int index) ? found.GetChild(index) : found.Find(part);
            }
            return found?.gameObject;
        }

        public static void Press(KeyCode key) => pressed.Add(key);

        public static void Run(float seconds)
        {
            for (int i = 0; i < System.Math.Round(seconds / Time.deltaTime); i++)
            {
                Step();
            }
        }

        /// <summary>
        /// One frame: Start, FixedUpdate, Update, due invokes and coroutines, then the destroyed objects go.
        /// </summary>
        public static void Step()
        {
            Time.frameCount++;
            Input.down = pressed;
            pressed = new List<KeyCode>();
            // Each behaviour gets FixedUpdate exactly once per frame here, unlike Unity, which
            // runs it zero or more times per frame on its own fixed step.
            foreach (string phase in new[] { "Start", "FixedUpdate", "Update" })
            {
                foreach (MonoBehaviour behaviour in objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
                {
                    if (!behaviour.enabled || !behaviour.gameObject.activeInHierarchy || behaviour.started != (phase != "Start"))
                    {
                        continue;
                    }
                    behaviour.started = true;
                    behaviour.Call(phase);
                }
            }
            foreach (var due in invokes.Where(i => i.at <= Time.time + 0.0001f).ToList())
            {
                invokes.Remove(due);
                due.owner.Call(due.method);
            }
            foreach (Routine routine in routines.ToList())
            {
                if (routines.Contains(routine) && routine.frame < Time.frameCount && routine.at <= Time.time + 0.0001f)
                {
                    Resume(routine);
                }
            }
            foreach (GameObject gone in destroyed.Distinct().ToList())
            {
                if (gone.activeInHierarchy)
                {
                    gone.Propagate(false);
                }
                gone.transform.Attach(null);
                Forget(gone);
            }
            destroyed.Clear();
            Input.down.Clear();
        }

        static void Forget(GameObject gone)
        {
            objects.Remove(gone);
            foreach (Transform child in gone.transform.children)
            {
                Forget(child.gameObject);
            }
        }

        internal static void Resume(Routine running)
        {
            bool more = false;
            try
            {
                more = running.routine.MoveNext();
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }
            if (!more)
            {
                routines.Remove(running);
                return;
            }
            running.frame = Time.frameCount;
            // Only WaitForSeconds delays a routine here. Any other yielded value resumes it on the
            // next frame, including a started coroutine, which Unity would wait for until it
            // finishes.
            running.at = running.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }

        /// <summary>
        /// Ends the scene: active objects are disabled, then everything is dropped.
        /// </summary>
        public static void Clear()
        {
            foreach (GameObject root in Roots.Where(o => o.activeSelf).ToList())
            {
                root.SetActive(false);
            }
            objects.Clear();
            destroyed.Clear();
            routines.Clear();
            invokes.Clear();
            Time.frameCount = 0;
            OpenedURL = null;
            QuitRequested = false;
            Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }
}
