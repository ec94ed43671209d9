// Stand-in for Cysharp UniTask: awaitable tasks whose continuations run on the stand-in player loop.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus { Pending, Succeeded, Faulted, Canceled }

    public enum PlayerLoopTiming
    {
        Initialization, LastInitialization, EarlyUpdate, LastEarlyUpdate, FixedUpdate, LastFixedUpdate,
        PreUpdate, LastPreUpdate, Update, LastUpdate, PreLateUpdate, LastPreLateUpdate,
        PostLateUpdate, LastPostLateUpdate, TimeUpdate, LastTimeUpdate
    }

    /// <summary>The completion state behind a pending task; continuations run when it completes.</summary>
    internal class Promise
    {
        public UniTaskStatus Status;
        ExceptionDispatchInfo error;
        readonly List<Action> continuations = new List<Action>(1);

        public bool IsCompleted => Status != UniTaskStatus.Pending;
        public Exception Error => error?.SourceException;

        public bool TrySetResult() => Complete(UniTaskStatus.Succeeded, null);
        public bool TrySetException(Exception e) =>
            Complete(e is OperationCanceledException ? UniTaskStatus.Canceled : UniTaskStatus.Faulted, ExceptionDispatchInfo.Capture(e));
        public bool TrySetCanceled(CancellationToken token = default) =>
            Complete(UniTaskStatus.Canceled, ExceptionDispatchInfo.Capture(new OperationCanceledException(token)));

        bool Complete(UniTaskStatus status, ExceptionDispatchInfo e)
        {
            if (IsCompleted) return false;
            Status = status;
            error = e;
            var list = continuations.ToArray();
            continuations.Clear();
            foreach (var c in list)
            {
                try { c(); }
                catch (Exception ex) { UniTaskLoop.Report(ex); }
            }
            return true;
        }

        public void OnCompleted(Action continuation)
        {
            if (IsCompleted) continuation();
            else continuations.Add(continuation);
        }

        public void ThrowIfNotSucceeded()
        {
            if (Status == UniTaskStatus.Pending) throw new InvalidOperationException("The task has not completed yet.");
            error?.Throw();
        }
    }

    internal sealed class Promise<T> : Promise
    {
        public T Result;
        public bool TrySetResult(T value)
        {
            if (IsCompleted) return false;
            Result = value;
            return TrySetResult();
        }
    }

    /// <summary>
    /// A Promise is never pooled or reset, so the same task can be awaited any number of times
    /// here. Real UniTask forbids a second await of an async method's task.
    /// </summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly Promise promise;
        internal UniTask(Promise promise) { this.promise = promise; }

        public UniTaskStatus Status => promise == null ? UniTaskStatus.Succeeded : promise.Status;
        public Awaiter GetAwaiter() => new Awaiter(promise);

        public static UniTask CompletedTask => default;
        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);
        public static UniTask FromCanceled(CancellationToken token = default)
        {
            var p = new Promise();
            p.TrySetCanceled(token);
            return new UniTask(p);
        }
        public static UniTask FromException(Exception e)
        {
            var p = new Promise();
            p.TrySetException(e);
            return new UniTask(p);
        }

        /// <summary>Completes at the next run of the given timing.</summary>
        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            UniTaskLoop.Poll(UniTaskLoop.HookOf(timing), cancellationToken, () => true);

        /// <summary>Completes at the end of the current frame.</summary>
        public static UniTask WaitForEndOfFrame(CancellationToken cancellationToken = default) =>
            UniTaskLoop.Poll(UniTaskLoop.Hook.EndOfFrame, cancellationToken, () => true);

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            UniTaskLoop.Poll(UniTaskLoop.HookOf(timing), cancellationToken, predicate);

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            UniTaskLoop.Poll(UniTaskLoop.HookOf(timing), cancellationToken, () => !predicate());

        /// <summary>Waits the given number of frames; the frame it was called in does not count.</summary>
        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int startFrame = UnityEngine.Time.frameCount, counted = 0;
            return UniTaskLoop.Poll(UniTaskLoop.HookOf(delayTiming), cancellationToken, () =>
                delayFrameCount <= 0 || (UnityEngine.Time.frameCount != startFrame && ++counted >= delayFrameCount));
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) =>
            Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);

        /// <summary>Waits on scaled time (Time.time), or unscaled time when ignoreTimeScale is set.</summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            Func<float> clock = () => ignoreTimeScale ? UnityEngine.Time.unscaledTime : UnityEngine.Time.time;
            float start = clock(), seconds = (float)delayTimeSpan.TotalSeconds;
            return UniTaskLoop.Poll(UniTaskLoop.HookOf(delayTiming), cancellationToken, () => clock() - start >= seconds - 1e-4f);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Promise promise;
            internal Awaiter(Promise promise) { this.promise = promise; }
            public bool IsCompleted => promise == null || promise.IsCompleted;
            public void GetResult() => promise?.ThrowIfNotSucceeded();
            public void OnCompleted(Action continuation)
            {
                if (promise == null) continuation();
                else promise.OnCompleted(continuation);
            }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly Promise<T> promise;
        readonly T result;
        internal UniTask(Promise<T> promise) { this.promise = promise; result = default; }
        public UniTask(T result) { promise = null; this.result = result; }

        public UniTaskStatus Status => promise == null ? UniTaskStatus.Succeeded : promise.Status;
        public Awaiter GetAwaiter() => new Awaiter(this);
        public UniTask AsUniTask() => new UniTask(promise);
        public static implicit operator UniTask(UniTask<T> task) => task.AsUniTask();

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> task;
            internal Awaiter(UniTask<T> task) { this.task = task; }
            public bool IsCompleted => task.promise == null || task.promise.IsCompleted;
            public T GetResult()
            {
                if (task.promise == null) return task.result;
                task.promise.ThrowIfNotSucceeded();
                return task.promise.Result;
            }
            public void OnCompleted(Action continuation)
            {
                if (task.promise == null) continuation();
                else task.promise.OnCompleted(continuation);
            }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    /// <summary>Return type of fire-and-forget async methods; their exceptions are logged.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    public class UniTaskCompletionSource
    {
        readonly Promise promise = new Promise();
        public UniTask Task => new UniTask(promise);
        public bool TrySetResult() => promise.TrySetResult();
        public bool TrySetCanceled(CancellationToken cancellationToken = default) => promise.TrySetCanceled(cancellationToken);
        public bool TrySetException(Exception exception) => promise.TrySetException(exception);
    }

    public class UniTaskCompletionSource<T>
    {
        readonly Promise<T> promise = new Promise<T>();
        public UniTask<T> Task => new UniTask<T>(promise);
        public bool TrySetResult(T result) => promise.TrySetResult(result);
        public bool TrySetCanceled(CancellationToken cancellationToken = default) => promise.TrySetCanceled(cancellationToken);
        public bool TrySetException(Exception exception) => promise.TrySetException(exception);
    }

    public static class UniTaskStatusExtensions
    {
        public static bool IsCompleted(this UniTaskStatus status) => status != UniTaskStatus.Pending;
    }

    public static class UniTaskExtensions
    {
        /// <summary>Runs the task without awaiting it; a failure other than cancellation is logged.</summary>
        public static void Forget(this UniTask task)
        {
            var p = task.promise;
            p?.OnCompleted(() => { if (p.Status == UniTaskStatus.Faulted) UniTaskLoop.Report(p.Error); });
        }

        public static void Forget<T>(this UniTask<T> task) => task.AsUniTask().Forget();

        /// <summary>Awaiting the result gives true when the task was cancelled, instead of throwing.</summary>
        public static async UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            try { await task; return false; }
            catch (OperationCanceledException) { return true; }
        }
    }

    public static class UniTaskCancellationExtensions
    {
        /// <summary>A token cancelled once the object's GameObject is destroyed.</summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this UnityEngine.Component component) =>
            component == null ? new CancellationToken(true) : UniTaskLoop.TokenFor(component.gameObject);

        public static CancellationToken GetCancellationTokenOnDestroy(this UnityEngine.GameObject gameObject) =>
            gameObject == null ? new CancellationToken(true) : UniTaskLoop.TokenFor(gameObject);
    }
}
