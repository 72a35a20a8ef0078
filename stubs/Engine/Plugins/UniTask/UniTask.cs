// Stands in for UniTask (Cysharp.Threading.Tasks): thread switches, UniTaskVoid and the destroy token that Logger.cs uses.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
        /// <summary>
        /// The cancellation token is ignored in this stub. In UniTask, a token already cancelled
        /// when the await resumes makes it throw OperationCanceledException.
        /// </summary>
        public static SwitchToMainThreadAwaitable SwitchToMainThread(CancellationToken cancellationToken = default) => default;
        public static SwitchToThreadPoolAwaitable SwitchToThreadPool() => default;
    }

    // Resumes on the engine's frame loop (next frame), at once when already on it.
    public readonly struct SwitchToMainThreadAwaitable
    {
        public Awaiter GetAwaiter() => default;
        public readonly struct Awaiter : INotifyCompletion
        {
            public bool IsCompleted => Thread.CurrentThread == EngineRuntime.mainThread;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => EngineRuntime.Post(continuation);
        }
    }

    public readonly struct SwitchToThreadPoolAwaitable
    {
        public Awaiter GetAwaiter() => default;
        public readonly struct Awaiter : INotifyCompletion
        {
            public bool IsCompleted => false;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => ThreadPool.QueueUserWorkItem(_ => continuation());
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    // Runs an `async UniTaskVoid` method; its exceptions are logged (cancellation is silent), never rethrown.
    public struct AsyncUniTaskVoidMethodBuilder
    {
        AsyncTaskMethodBuilder inner;
        public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };
        public UniTaskVoid Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult() => inner.SetResult();
        public void SetException(Exception exception)
        {
            if (!(exception is OperationCanceledException)) Debug.LogException(exception);
        }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public static class UniTaskCancellationExtensions
    {
        public static CancellationToken GetCancellationTokenOnDestroy(this MonoBehaviour component)
        {
            var trigger = component.GetComponent<AsyncDestroyTrigger>();
            if (trigger == null) trigger = component.gameObject.AddComponent<AsyncDestroyTrigger>();
            return trigger.Source.Token;
        }
    }

    // Cancels its token when its GameObject is destroyed.
    internal class AsyncDestroyTrigger : MonoBehaviour
    {
        [NonSerialized] internal readonly CancellationTokenSource Source = new CancellationTokenSource();
        void OnDestroy() { Source.Cancel(); }
    }
}
