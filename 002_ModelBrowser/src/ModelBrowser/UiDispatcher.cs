/*
 * Wraps one WPF Dispatcher for posting work to the UI thread and keeps a priority queue of actions
 * that are handed to it one at a time. Initialize must run on the UI thread before BeginInvoke or
 * Post, and before ProcessQueueAsync has anything to dispatch; otherwise EnsureInitialized throws.
 * Enqueue only stores an action. ProcessQueueAsync pops the highest DispatcherPriority first, in
 * call order among equal priorities, and awaits each operation before dispatching the next.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Windows.Threading;
using System.Windows;

namespace ModelBrowser
{
    public static class UiDispatcher
    {
        /// <summary>
        /// A max heap, so larger DispatcherPriority values, which WPF treats as more urgent, are
        /// popped first.
        /// </summary>
        private static readonly MaxHeap<QueuedAction> queue = new MaxHeap<QueuedAction>();
        private static Dispatcher dispatcher;
        private static bool isProcessing;

        private class QueuedAction : IComparable<QueuedAction>
        {
            private static long enqueued;
            private readonly Action action;
            private readonly DispatcherPriority priority;
            private readonly long order;

            public QueuedAction(Action action, DispatcherPriority priority)
            {
                this.action = action;
                this.priority = priority;
                // Earlier calls get larger values, so the max-heap pops older actions first among
                // equal priorities (FIFO). A running count keeps calls within one clock tick apart.
                order = long.MaxValue - ++enqueued;
            }

            public Action GetAction() => action;

            public DispatcherPriority GetPriority() => priority;

            private long GetOrder() => order;

            public int CompareTo(QueuedAction? other)
            {
                // Priority is compared first and order only breaks ties, so a newer high-priority
                // action still runs before an older low-priority one.
                var result = ((int)this.GetPriority()).CompareTo((int)other.GetPriority());

                if (result == 0)
                    result = this.GetOrder().CompareTo(other.GetOrder());

                return result;
            }
        }

        public static void Initialize()
        {
            // A dispatcher whose thread is still alive is kept, so later calls from other threads
            // don't replace it; a dead one is replaced by the caller's.
            if (GetDispatcher() is not null && GetDispatcher().Thread.IsAlive)
                return;

            SetDispatcher(Dispatcher.CurrentDispatcher);
        }

        private static void EnsureInitialized()
        {
            if (GetDispatcher() is not null)
                return;

            throw new InvalidOperationException(a.af.푝퐶());
        }

        public static void Post(Action action)
        {
            Post(action, DispatcherPriority.Normal);
        }

        public static void Post(Action action, DispatcherPriority priority)
        {
            BeginInvoke(action, priority);
        }

        public static DispatcherOperation BeginInvoke(Action action)
        {
            return BeginInvoke(action, DispatcherPriority.Normal);
        }

        public static DispatcherOperation BeginInvoke(Action action, DispatcherPriority priority)
        {
            EnsureInitialized();

            return GetDispatcher().BeginInvoke(action, priority);
        }

        public static void Enqueue(Action action)
        {
            Enqueue(action, DispatcherPriority.Normal);
        }

        public static void Enqueue(Action action, DispatcherPriority priority)
        {
            queue.Push(new QueuedAction(action, priority));
        }

        private static bool IsProcessing() => isProcessing;

        private static void SetProcessing(bool value) => isProcessing = value;

        public static async Task ProcessQueueAsync()
        {
            // Only one loop runs at a time; a second call returns immediately and leaves the
            // queued items to the loop already running.
            if (IsProcessing())
                return;

            SetProcessing(true);

            try
            {
                while (queue.HasItems())
                {
                    var next = queue.Pop();

                    // Awaiting the DispatcherOperation means the next action is not posted until
                    // this one has run on the UI thread.
                    await BeginInvoke(next.GetAction(), next.GetPriority());
                }
            }
            finally
            {
                // The finally block clears the flag even when dispatching throws, so later calls
                // can start a new loop.
                SetProcessing(false);
            }
        }

        public static void ClearQueue()
        {
            queue.Clear();
        }

        private static Dispatcher GetDispatcher() => dispatcher;

        private static void SetDispatcher(Dispatcher value) => dispatcher = value;
    }
}
