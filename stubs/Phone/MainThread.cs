// Stands in for the phone's UI thread: one thread that runs what is posted to it in order, with a
// SynchronizationContext that posts there, so awaits and
// TaskScheduler.FromCurrentSynchronizationContext() come back to it as on a phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn
{
    public sealed class MainThread : IDisposable
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly List<Exception> errors = new List<Exception>();
        readonly Thread thread;

        public MainThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "Main thread" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>
        /// Exceptions that escaped what ran on this thread (on a phone they would end the app).
        /// </summary>
        public IReadOnlyList<Exception> Errors
        {
            get { lock (errors) return errors.ToArray(); }
        }

        public event Action<Exception> UnhandledException;

        /// <summary>
        /// Queues the action; once the phone is off, nothing more runs.
        /// </summary>
        public void Post(Action action) => TryPost(action);

        /// <summary>
        /// Runs the function on this thread after what is queued before it, and hands back its
        /// result or exception.
        /// </summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsCurrent) return function();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            bool queued = TryPost(() =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            if (!queued) throw new ObjectDisposedException(nameof(MainThread));
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public void Dispose()
        {
            queue.CompleteAdding();
            if (!IsCurrent) thread.Join();
        }

        bool TryPost(Action action)
        {
            try
            {
                queue.Add(action);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new Context(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    lock (errors) errors.Add(e);
                    UnhandledException?.Invoke(e);
                }
            }
        }

        sealed class Context : SynchronizationContext
        {
            readonly MainThread main;

            public Context(MainThread main)
            {
                this.main = main;
            }

            public override void Post(SendOrPostCallback d, object state) => main.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => main.Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
