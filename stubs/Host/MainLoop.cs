// Stands in for the phone platform: the phone's main (UI) thread and its message loop.
// Device.BeginInvokeOnMainThread, Device.StartTimer and every `await` continuation that
// captured the main thread's SynchronizationContext run here, one at a time, in order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PhoneStandIn
{
    sealed class MainLoop : SynchronizationContext
    {
        sealed class PendingTimer
        {
            public DateTime Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
            public bool Fired;
        }

        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<PendingTimer> timers = new List<PendingTimer>();
        Thread thread;
        bool busy;
        bool stopped;
        DateTime lastActivity = DateTime.UtcNow;

        /// <summary>Platform bookkeeping run after every work item (appearing, platform-enabled).</summary>
        public Action AfterEach;

        /// <summary>An exception that escaped a work item (an async void handler, a timer).</summary>
        public Action<Exception> Unhandled;

        public bool IsMainThread => Thread.CurrentThread == thread;

        public void Start()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "phone main thread" };
            thread.Start();
        }

        public void Stop()
        {
            lock (gate)
            {
                stopped = true;
                Monitor.PulseAll(gate);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
                d(state);
            else
                Invoke(() => { d(state); return 0; });
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Enqueue(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add(new PendingTimer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback });
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs f on the main thread and returns its result (exceptions are rethrown).</summary>
        public T Invoke<T>(Func<T> f)
        {
            if (IsMainThread)
                return f();
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() =>
            {
                try
                {
                    tcs.SetResult(f());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            return tcs.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits until nothing is queued or running, no web request is open, no short one-shot timer
        /// is waiting, and this has held for `settle`. False when `max` passed first.
        /// </summary>
        public bool WaitIdle(TimeSpan settle, TimeSpan max, Func<int> openRequests)
        {
            var deadline = DateTime.UtcNow + max;
            lock (gate)
            {
                while (true)
                {
                    var now = DateTime.UtcNow;
                    bool quiet = queue.Count == 0 && !busy && !timers.Any(t => !t.Fired && t.Interval <= TimeSpan.FromSeconds(2));
                    if (openRequests() > 0)
                    {
                        quiet = false;
                        lastActivity = now;
                    }
                    if (quiet && now - lastActivity >= settle)
                        return true;
                    if (now > deadline || stopped)
                        return false;
                    Monitor.Wait(gate, 20);
                }
            }
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action next = null;
                lock (gate)
                {
                    while (next == null)
                    {
                        if (stopped)
                            return;
                        var now = DateTime.UtcNow;
                        if (queue.Count > 0)
                        {
                            next = queue.Dequeue();
                            break;
                        }
                        var due = timers.Where(t => t.Due <= now).OrderBy(t => t.Due).FirstOrDefault();
                        if (due != null)
                        {
                            timers.Remove(due);
                            next = () => RunTimer(due);
                            break;
                        }
                        int wait = timers.Count == 0 ? 500 : (int)Math.Clamp((timers.Min(t => t.Due) - now).TotalMilliseconds, 1, 500);
                        Monitor.Wait(gate, wait);
                    }
                    busy = true;
                }
                // An exception from a work item goes to Unhandled and the loop keeps running,
                // whereas an unhandled exception on the Android main thread ends the app.
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    Unhandled?.Invoke(e);
                }
                try
                {
                    AfterEach?.Invoke();
                }
                catch (Exception e)
                {
                    Unhandled?.Invoke(e);
                }
                lock (gate)
                {
                    busy = false;
                    lastActivity = DateTime.UtcNow;
                    Monitor.PulseAll(gate);
                }
            }
        }

        void RunTimer(PendingTimer timer)
        {
            timer.Fired = true;
            if (timer.Callback())
            {
                lock (gate)
                {
                    timer.Due = DateTime.UtcNow + timer.Interval;
                    timers.Add(timer);
                }
            }
        }
    }
}
