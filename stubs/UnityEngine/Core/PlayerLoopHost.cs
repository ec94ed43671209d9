// The stand-in engine's player loop and typed-command host: runs frames of messages, physics and coroutines,
// and reads commands from standard input, one a line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoopHost
    {
        static readonly Dictionary<string, Action<string[]>> commands = new Dictionary<string, Action<string[]>>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> registered = new HashSet<MonoBehaviour>();
        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        static float fixedAccumulator;

        public static event Action EarlyUpdate;
        public static event Action BeforeFixedUpdate;
        public static event Action PhysicsStep;
        public static event Action AfterUpdate;
        public static event Action AfterLateUpdate;
        public static event Action EndOfFrame;

        /// <summary>Standard output of the host.</summary>
        public static TextWriter Out { get; set; } = Console.Out;
        public static int FrameCount => Time.frameCount;
        /// <summary>True once `quit` was read or Quit was called.</summary>
        public static bool QuitRequested { get; internal set; }

        public static void RegisterCommand(string name, Action<string[]> handler) => commands[name] = handler;

        static readonly HostSynchronizationContext syncContext = new HostSynchronizationContext();

        static PlayerLoopHost()
        {
            RegisterCommand("frames", a => RunFrames(int.Parse(a[0])));
            RegisterCommand("seconds", a => RunFrames(Mathf.RoundToInt(float.Parse(a[0], CultureInfo.InvariantCulture) / Time.FrameTime)));
            RegisterCommand("key", a => Input.QueueKey((KeyCode)Enum.Parse(typeof(KeyCode), a[0], true)));
            RegisterCommand("mouse", a => Input.QueueMouse(F(a, 0), F(a, 1), a.Length > 2 ? F(a, 2) : 0f));
            RegisterCommand("objects", a => PrintObjects(a.Length > 0 ? string.Join(" ", a) : ""));
            RegisterCommand("quit", a => QuitRequested = true);
        }
        static float F(string[] a, int i) => float.Parse(a[i], CultureInfo.InvariantCulture);

        /// <summary>Reads commands until `quit` or the end of input.</summary>
        public static void Run(TextReader input)
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(syncContext);
            string line;
            while (!QuitRequested && (line = input.ReadLine()) != null) Execute(line);
        }

        /// <summary>Runs one command line; `#` starts a comment.</summary>
        public static void Execute(string line)
        {
            var hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            if (!commands.TryGetValue(parts[0], out var handler)) { Out.WriteLine($"unknown command: {parts[0]}"); return; }
            try { handler(parts.Skip(1).ToArray()); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) { Out.WriteLine($"bad command: {line.Trim()} ({e.Message})"); }
        }

        static void PrintObjects(string text)
        {
            foreach (var go in GameObject.AllObjects.ToArray())
                if (go.activeInHierarchy && go.name.Contains(text))
                    Out.WriteLine($"{go.transform.GetPath()} {go.transform.position}");
        }

        public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) RunFrame(); }

        public static void RunFrame()
        {
            if (System.Threading.SynchronizationContext.Current != syncContext) System.Threading.SynchronizationContext.SetSynchronizationContext(syncContext);
            Time.BeginFrame();
            Input.BeginFrame();
            EarlyUpdate?.Invoke();
            RunStarts();
            if (Time.timeScale > 0f)
            {
                fixedAccumulator += Time.deltaTime;
                // No cap from Time.maximumDeltaTime is applied here, unlike Unity's loop, so every
                // fixed step the accumulator holds is run; with the default 0.02 s step and 1/60 s
                // frames, most frames run one step and every sixth runs none.
                while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time.BeginFixedStep();
                    BeforeFixedUpdate?.Invoke();
                    Broadcast("FixedUpdate");
                    PhysicsStep?.Invoke();
                    StepCoroutines(c => c.waitingOn is WaitForFixedUpdate);
                    Time.EndFixedStep();
                }
            }
            RunStarts();
            Broadcast("Update");
            syncContext.RunPosted();
            AfterUpdate?.Invoke();
            StepCoroutines(c => !(c.waitingOn is WaitForFixedUpdate) && !(c.waitingOn is WaitForEndOfFrame));
            Broadcast("LateUpdate");
            AfterLateUpdate?.Invoke();
            EndOfFrame?.Invoke();
            StepCoroutines(c => c.waitingOn is WaitForEndOfFrame);
            RunDestroys();
        }

        internal static void Register(MonoBehaviour mb)
        {
            if (registered.Add(mb)) behaviours.Add(mb);
        }

        static void RunStarts()
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.started || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                var result = Invoke(mb, "Start", null);
                if (result is IEnumerator e) mb.StartCoroutine(e);
            }
        }

        static void Broadcast(string message)
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.isDestroyed) { behaviours.Remove(mb); registered.Remove(mb); continue; }
                if (mb.started && mb.isActiveAndEnabled) Invoke(mb, message, null);
            }
        }

        static MethodInfo Find(Type type, string message)
        {
            if (methodCache.TryGetValue((type, message), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == message && x.GetParameters().Length <= 1 && !x.IsGenericMethod)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            methodCache[(type, message)] = m;
            return m;
        }

        /// <summary>Calls a message on one object (with its argument when the method takes one); logs its exception.</summary>
        internal static object Invoke(object target, string message, object arg)
        {
            var m = Find(target.GetType(), message);
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        /// <summary>Calls a message on every enabled MonoBehaviour of the object; true when one had it.</summary>
        internal static bool SendToBehaviours(GameObject go, string message, object arg)
        {
            var any = false;
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.isDestroyed && Find(mb.GetType(), message) != null)
                {
                    any = true;
                    if (mb.isActiveAndEnabled || message.StartsWith("OnCollision") || message.StartsWith("OnTrigger")) Invoke(mb, message, arg);
                }
            }
            return any;
        }

        internal static void StartCoroutine(Coroutine c)
        {
            running.Add(c);
            Step(c);
        }

        static void StepCoroutines(Func<Coroutine, bool> due)
        {
            foreach (var c in running.ToArray())
            {
                if (c.finished || c.owner == null || !c.owner.gameObject.activeInHierarchy) { c.finished = true; running.Remove(c); continue; }
                if (due(c) && Ready(c)) Step(c);
            }
        }

        static bool Ready(Coroutine c)
        {
            switch (c.waitingOn)
            {
                case WaitForSeconds w: return Time.time >= c.waitUntil;
                case Coroutine other: return other.finished;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void Step(Coroutine c)
        {
            while (!c.finished && c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.finished = true; break; }
                if (!moved) { c.stack.Pop(); c.waitingOn = null; if (c.stack.Count == 0) break; continue; }
                var y = top.Current;
                c.waitingOn = y;
                if (y is WaitForSeconds w) c.waitUntil = Time.time + w.seconds;
                else if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                return;
            }
            c.finished = true;
            running.Remove(c);
            c.owner?.coroutines.Remove(c);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add((obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            var due = pendingDestroys.Where(d => d.time <= Time.time + 1e-5f).ToList();
            foreach (var d in due) pendingDestroys.Remove(d);
            foreach (var d in due) d.obj.DestroyNow();
        }
    }
}
