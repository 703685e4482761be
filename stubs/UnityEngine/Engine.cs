// Stand-in for the Unity engine's player loop. One Engine is one copy of the game, with its own
// scene, time, input, camera and quit flag; Unity's static calls act on Engine.Current.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Engine
    {
        public static Engine Current;
        public const float FrameTime = 1f / 60;

        public readonly string Name;
        readonly Func<int, List<GameObject>> buildScene;
        List<GameObject> roots = new List<GameObject>();
        readonly List<(IEnumerator routine, int resumeFrame)> coroutines = new List<(IEnumerator, int)>();
        internal int frame, loadFrame;
        int? pendingScene;
        internal bool quitRequested;
        public int SceneIndex { get; private set; }
        public bool LoadPending => pendingScene != null;
        public bool HasQuit { get; private set; }
        public Vector3 mousePosition;
        // True for the one frame that follows a click.
        public bool mouseDown;
        // The network client hooks in here: it takes its messages at the start of each frame, and
        // leaves when the program ends.
        public event Action FrameStarting, Quitting;

        public Engine(string name, Func<int, List<GameObject>> buildScene)
        {
            Name = name;
            this.buildScene = buildScene;
        }

        public void LoadScene(int index) => pendingScene = index;

        // Unloads the scene (OnDisable), builds the next one and wakes it (Awake, then OnEnable).
        public void Load(int index)
        {
            Current = this;
            DisableAll();
            pendingScene = null;
            coroutines.Clear();
            roots = buildScene(index);
            SceneIndex = index;
            loadFrame = frame;
            foreach (var root in roots)
                Wake(root);
        }

        void DisableAll()
        {
            foreach (var b in All<MonoBehaviour>().ToList())
                Call(b, "OnDisable");
        }

        internal void Wake(GameObject o)
        {
            foreach (var b in o.Active().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
            {
                Call(b, "Awake");
                Call(b, "OnEnable");
            }
        }

        // One frame: network messages, Start for new scripts, Update, coroutines, then a quit or a
        // scene load asked for during the frame.
        public void Step()
        {
            Current = this;
            frame++;
            FrameStarting?.Invoke();
            var behaviours = All<MonoBehaviour>().ToList();
            foreach (var b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                if (Call(b, "Start") is IEnumerator routine)
                    Advance(routine);
            }
            foreach (var b in behaviours)
                Call(b, "Update");
            foreach (var c in coroutines.ToList())
            {
                if (c.resumeFrame > frame) continue;
                coroutines.Remove(c);
                Advance(c.routine);
            }
            mouseDown = false;
            if (quitRequested)
            {
                DisableAll();
                HasQuit = true;
                Quitting?.Invoke();
            }
            else if (pendingScene is int index)
                Load(index);
        }

        void Advance(IEnumerator routine)
        {
            if (!routine.MoveNext()) return;
            int wait = routine.Current is WaitForSeconds w ? (int)Math.Ceiling(w.seconds / FrameTime - 1e-3) : 1;
            coroutines.Add((routine, frame + wait));
        }

        // Components of type T on the objects active in the hierarchy, depth first.
        public IEnumerable<T> All<T>() where T : class =>
            roots.SelectMany(r => r.Active()).SelectMany(o => o.components.OfType<T>());

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static object Call(object target, string name)
        {
            var key = (target.GetType(), name);
            if (!methods.TryGetValue(key, out var method))
            {
                for (var t = key.Item1; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = method;
            }
            return method?.Invoke(target, null);
        }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float deltaTime => Engine.FrameTime;
        public static float timeSinceLevelLoad => (Engine.Current.frame - Engine.Current.loadFrame) * Engine.FrameTime;
    }

    public static class Input
    {
        public static Vector3 mousePosition => Engine.Current.mousePosition;
        public static bool GetMouseButtonDown(int button) => button == 0 && Engine.Current.mouseDown;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }
        // Takes effect at the end of the frame.
        public static void Quit() => Engine.Current.quitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Random
    {
        static System.Random generator = new System.Random();
        public static void InitState(int seed) => generator = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.Current.LoadScene(sceneBuildIndex);
    }
}
