// Stands in for the phone's UI thread: one thread runs the queued work (BeginInvokeOnMainThread,
// awaits that come back through its SynchronizationContext, Forms timers), one item at a time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Phone
{
    sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly List<Timer> timers = new List<Timer>();
        readonly Thread thread;
        volatile bool running;
        long lastWork = Environment.TickCount64;

        /// <summary>Runs whenever the queue has emptied (the renderer catching up with the app).</summary>
        public Action Idle;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsInvokeRequired => Thread.CurrentThread != thread;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        bool Enqueue(Action action)
        {
            try
            {
                queue.Add(action);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;   // the loop has ended: the work is dropped, as on a closed app
            }
        }

        /// <summary>Runs the action on the loop and waits for it; its exception comes back to the caller.</summary>
        public void Invoke(Action action)
        {
            if (!IsInvokeRequired)
            {
                action();
                return;
            }
            Task task;
            using (ExecutionContext.SuppressFlow())
            {
                task = new Task(action);   // as on the phone, what the app sets on its main thread (the culture) stays
            }
            if (!Enqueue(task.RunSynchronously) || !SpinWait.SpinUntil(() => task.IsCompleted || !thread.IsAlive, Timeout.Infinite) || !task.IsCompleted)
            {
                throw new ObjectDisposedException("the phone's session has ended");
            }
            task.GetAwaiter().GetResult();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Enqueue(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
            lock (timers)
            {
                timers.Add(timer);
            }
        }

        /// <summary>Waits until the loop has had nothing to do for quietMs (at most maxMs).</summary>
        public void Settle(int quietMs = 100, int maxMs = 3000)
        {
            var end = Environment.TickCount64 + maxMs;
            while (Environment.TickCount64 < end && thread.IsAlive)
            {
                if (queue.Count == 0 && !running && Environment.TickCount64 - Interlocked.Read(ref lastWork) >= quietMs)
                {
                    return;
                }
                Thread.Sleep(10);
            }
        }

        public void Stop()
        {
            queue.CompleteAdding();
            lock (timers)
            {
                timers.ForEach(t => t.Dispose());
            }
            if (IsInvokeRequired)
            {
                thread.Join(5000);
            }
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                running = true;
                try
                {
                    action();
                    if (queue.Count == 0)
                    {
                        Idle?.Invoke();
                    }
                }
                catch (Exception e)
                {
                    PhonePlatform.Report(e);
                }
                Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                running = false;
            }
        }
    }
}
