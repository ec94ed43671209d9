// Stand-in for Unity's synchronization context: work posted to the main thread runs in the next frame's
// Update, and an exception thrown from an async void method is logged instead of ending the process.
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed class HostSynchronizationContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;

        internal void RunPosted()
        {
            int count;
            lock (queue) count = queue.Count;
            for (int i = 0; i < count; i++)
            {
                (SendOrPostCallback callback, object state) item;
                lock (queue) item = queue.Dequeue();
                try { item.callback(item.state); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }
    }
}
