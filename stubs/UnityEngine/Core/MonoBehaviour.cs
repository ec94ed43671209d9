// Stand-in for UnityEngine.MonoBehaviour and ScriptableObject: messages found by reflection, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            PlayerLoopHost.StartCoroutine(c);
            return c;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)PlayerLoopHost.Invoke(this, methodName, null));
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.finished = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines) if (c.Root == routine) c.finished = true; }
        /// <summary>
        /// Invoke and InvokeRepeating run as coroutines here, so this also cancels pending Invoke
        /// calls, which Unity's StopAllCoroutines leaves running.
        /// </summary>
        public void StopAllCoroutines() { foreach (var c in coroutines) c.finished = true; coroutines.Clear(); }

        public void Invoke(string methodName, float time) => StartCoroutine(InvokeLater(methodName, time, -1f));
        public void InvokeRepeating(string methodName, float time, float repeatRate) => StartCoroutine(InvokeLater(methodName, time, repeatRate));
        public void CancelInvoke() { foreach (var c in coroutines) if (c.invokeName != null) c.finished = true; }
        public void CancelInvoke(string methodName) { foreach (var c in coroutines) if (c.invokeName == methodName) c.finished = true; }
        public bool IsInvoking(string methodName) => coroutines.Exists(c => c.invokeName == methodName && !c.finished);
        IEnumerator InvokeLater(string methodName, float time, float repeat)
        {
            coroutines[coroutines.Count - 1].invokeName = methodName;
            yield return new WaitForSeconds(time);
            do
            {
                PlayerLoopHost.Invoke(this, methodName, null);
                if (repeat < 0f) yield break;
                yield return new WaitForSeconds(repeat);
            } while (true);
        }

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> live = new List<ScriptableObject>();
        public ScriptableObject() { live.Add(this); }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            PlayerLoopHost.Invoke(so, "Awake", null);
            PlayerLoopHost.Invoke(so, "OnEnable", null);
            return so;
        }
        internal override void DestroyNow() { live.Remove(this); base.DestroyNow(); }
    }

    public class YieldInstruction { }

    /// <summary>A running coroutine: a stack of enumerators stepped by the player loop.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float waitUntil;
        internal bool finished;
        internal string invokeName;
        internal IEnumerator Root { get; }
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; Root = routine; stack.Push(routine); }
    }

    public class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForFixedUpdate : YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
        public float progress => isDone ? 1f : 0f;
        /// <summary>
        /// Stored but never read in this stub; in Unity, false holds an async scene load at
        /// progress 0.9.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }
}
