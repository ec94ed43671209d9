// Stand-in for UniTask's player-loop runner and async method builders: single-threaded, driven by the host loop.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Runs the pending waits at the player-loop hooks; each wait returns true while it keeps waiting.</summary>
    internal static class UniTaskLoop
    {
        /// <summary>
        /// Five hooks stand in for UniTask's many PlayerLoopTiming points. Timings that share a
        /// hook here run together, so their order within a frame can differ from UniTask, which
        /// runs a separate runner at each timing.
        /// </summary>
        internal enum Hook { Early, Fixed, Update, Late, EndOfFrame }

        static readonly List<Func<bool>>[] waits =
            { new List<Func<bool>>(), new List<Func<bool>>(), new List<Func<bool>>(), new List<Func<bool>>(), new List<Func<bool>>() };
        static readonly Dictionary<GameObject, CancellationTokenSource> destroyTokens =
            new Dictionary<GameObject, CancellationTokenSource>(ReferenceEqualityComparer.Instance);

        [ModuleInitializer]
        internal static void Init()
        {
            PlayerLoopHost.EarlyUpdate += () => Run(Hook.Early);
            PlayerLoopHost.BeforeFixedUpdate += () => Run(Hook.Fixed);
            PlayerLoopHost.AfterUpdate += () => Run(Hook.Update);
            PlayerLoopHost.AfterLateUpdate += () => Run(Hook.Late);
            PlayerLoopHost.EndOfFrame += () => Run(Hook.EndOfFrame);
        }

        internal static Hook HookOf(PlayerLoopTiming timing)
        {
            if (timing <= PlayerLoopTiming.LastEarlyUpdate) return Hook.Early;
            if (timing <= PlayerLoopTiming.LastFixedUpdate) return Hook.Fixed;
            if (timing <= PlayerLoopTiming.LastUpdate) return Hook.Update;
            return timing == PlayerLoopTiming.LastPostLateUpdate ? Hook.EndOfFrame : Hook.Late;
        }

        /// <summary>A task that completes at the first run of the hook where done() is true (or fails/cancels).</summary>
        internal static UniTask Poll(Hook hook, CancellationToken token, Func<bool> done)
        {
            if (token.IsCancellationRequested) return UniTask.FromCanceled(token);
            var p = new Promise();
            waits[(int)hook].Add(() =>
            {
                if (token.IsCancellationRequested) { p.TrySetCanceled(token); return false; }
                bool finished;
                try { finished = done(); }
                catch (Exception e) { p.TrySetException(e); return false; }
                if (finished) p.TrySetResult();
                return !finished;
            });
            return new UniTask(p);
        }

        static void Run(Hook hook)
        {
            PollDestroyed();
            var list = waits[(int)hook];
            int n = list.Count, kept = 0;
            for (int i = 0; i < n; i++)
            {
                var wait = list[i];
                bool keep;
                try { keep = wait(); }
                catch (Exception e) { Report(e); keep = false; }
                if (keep) list[kept++] = wait;
            }
            // Waits added while running go to the next run of this hook.
            int added = list.Count - n;
            for (int i = 0; i < added; i++) list[kept + i] = list[n + i];
            list.RemoveRange(kept + added, list.Count - kept - added);
        }

        /// <summary>
        /// This token is cancelled by polling: PollDestroyed cancels it at the first hook run after
        /// the object compares equal to null. UniTask's GetCancellationTokenOnDestroy cancels from
        /// the object's OnDestroy, so here code awaiting the token can still run in between.
        /// </summary>
        internal static CancellationToken TokenFor(GameObject go)
        {
            if (!destroyTokens.TryGetValue(go, out var cts)) destroyTokens[go] = cts = new CancellationTokenSource();
            return cts.Token;
        }

        static readonly List<GameObject> gone = new List<GameObject>();

        static void PollDestroyed()
        {
            foreach (var go in destroyTokens.Keys) if (go == null) gone.Add(go);
            foreach (var go in gone)
            {
                var cts = destroyTokens[go];
                destroyTokens.Remove(go);
                try { cts.Cancel(); }
                catch (Exception e) { Report(e); }
            }
            gone.Clear();
        }

        /// <summary>Logs an exception from a task nobody awaits; cancellation is not an error.</summary>
        internal static void Report(Exception e)
        {
            if (e is OperationCanceledException) return;
            if (e is AggregateException a && a.InnerException is OperationCanceledException) return;
            Debug.LogException(e);
        }
    }
}

namespace Cysharp.Threading.Tasks.CompilerServices
{
    internal static class StateMachineBox
    {
        /// <summary>Boxes the state machine once and gives the delegate that resumes it.</summary>
        internal static Action Runner<TStateMachine>(ref TStateMachine stateMachine, ref Action moveNext)
            where TStateMachine : IAsyncStateMachine
        {
            if (moveNext == null)
            {
                IAsyncStateMachine boxed = stateMachine;
                boxed.SetStateMachine(boxed);
                moveNext = boxed.MoveNext;
            }
            return moveNext;
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        Promise promise;
        Action moveNext;

        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task => new UniTask(promise);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { moveNext = stateMachine.MoveNext; }
        public void SetResult() { promise?.TrySetResult(); }
        public void SetException(Exception exception) { (promise ??= new Promise()).TrySetException(exception); }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise();
            awaiter.OnCompleted(StateMachineBox.Runner(ref stateMachine, ref moveNext));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise();
            awaiter.UnsafeOnCompleted(StateMachineBox.Runner(ref stateMachine, ref moveNext));
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        Promise<T> promise;
        Action moveNext;
        T result;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;
        public UniTask<T> Task => promise != null ? new UniTask<T>(promise) : new UniTask<T>(result);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { moveNext = stateMachine.MoveNext; }
        public void SetResult(T value)
        {
            if (promise == null) result = value;
            else promise.TrySetResult(value);
        }
        public void SetException(Exception exception) { (promise ??= new Promise<T>()).TrySetException(exception); }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<T>();
            awaiter.OnCompleted(StateMachineBox.Runner(ref stateMachine, ref moveNext));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<T>();
            awaiter.UnsafeOnCompleted(StateMachineBox.Runner(ref stateMachine, ref moveNext));
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        Action moveNext;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;
        public UniTaskVoid Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { moveNext = stateMachine.MoveNext; }
        public void SetResult() { }
        public void SetException(Exception exception) => UniTaskLoop.Report(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            awaiter.OnCompleted(StateMachineBox.Runner(ref stateMachine, ref moveNext));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            awaiter.UnsafeOnCompleted(StateMachineBox.Runner(ref stateMachine, ref moveNext));
    }
}
