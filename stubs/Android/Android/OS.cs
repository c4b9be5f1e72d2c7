// Plain stand-in of the Android host: Android.OS (Bundle, and the main thread's Looper: a queue of
// actions plus timers, installed as the thread's SynchronizationContext).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// Holds nothing here, unlike Android's Bundle, which stores keyed values.
    /// </summary>
    public class Bundle : Java.Lang.Object
    {
    }

    public sealed class Looper
    {
        // Timers due within this span keep the looper busy when a test waits for idle.
        static readonly TimeSpan IdleHorizon = TimeSpan.FromMilliseconds(100);

        static Looper s_main;
        [ThreadStatic] static Looper t_current;

        readonly object _gate = new object();
        readonly Queue<Action> _queue = new Queue<Action>();
        readonly List<LooperTimer> _timers = new List<LooperTimer>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly LooperSynchronizationContext _context;
        int _pendingOperations;
        bool _quit;

        Looper(Thread thread)
        {
            Thread = thread;
            _context = new LooperSynchronizationContext(this);
        }

        public Thread Thread { get; }

        public static Looper MainLooper => s_main;

        public static Looper MyLooper() => t_current;

        public SynchronizationContext SynchronizationContext => _context;

        public bool IsCurrentThread => Thread.CurrentThread == Thread;

        // Makes the calling thread the main thread.
        public static void Prepare()
        {
            // A second call replaces this thread's looper and the main looper, unlike Android,
            // where Prepare throws when the thread already has a looper.
            var looper = new Looper(Thread.CurrentThread);
            t_current = looper;
            s_main = looper;
            SynchronizationContext.SetSynchronizationContext(looper._context);
        }

        // Pumps the calling thread's looper until Quit is called.
        public static void Loop()
        {
            var looper = Current();
            looper._quit = false;
            while (true)
            {
                while (!looper._quit && looper.RunOne())
                {
                }
                if (looper._quit)
                    return;
                looper.WaitForWork(Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Quitting the main looper is allowed here, unlike Android, which throws for it. Loop can
        /// also run again afterwards, since it clears the quit flag.
        /// </summary>
        public void Quit()
        {
            lock (_gate)
            {
                _quit = true;
                Monitor.PulseAll(_gate);
            }
        }

        // Pumps until nothing is queued, no async operation is pending and no timer is due soon.
        // Timers that have already repeated do not count. False when max passes first.
        public static bool RunUntilIdle(TimeSpan max)
        {
            var looper = Current();
            var deadline = looper.Now + max;
            while (true)
            {
                while (looper.RunOne())
                {
                    if (looper.Now > deadline)
                        return false;
                }
                if (looper.IsIdle())
                    return true;
                var remaining = deadline - looper.Now;
                if (remaining <= TimeSpan.Zero)
                    return false;
                looper.WaitForWork(Min(remaining, TimeSpan.FromMilliseconds(50)));
            }
        }

        // Pumps until the condition, evaluated on this thread, holds. False when max passes first.
        public static bool RunUntil(Func<bool> condition, TimeSpan max)
        {
            var looper = Current();
            var deadline = looper.Now + max;
            while (true)
            {
                if (condition())
                    return true;
                if (looper.RunOne())
                {
                    if (looper.Now > deadline)
                        return condition();
                    continue;
                }
                var remaining = deadline - looper.Now;
                if (remaining <= TimeSpan.Zero)
                    return condition();
                looper.WaitForWork(Min(remaining, TimeSpan.FromMilliseconds(20)));
            }
        }

        internal void Post(Action action)
        {
            lock (_gate)
            {
                // Actions are still queued after Quit, unlike Android, which refuses posts to a
                // looper that has quit.
                _queue.Enqueue(action);
                Monitor.PulseAll(_gate);
            }
        }

        // The callback runs on this thread after the delay, and again every interval while it
        // returns true.
        internal LooperTimer PostTimer(TimeSpan interval, Func<bool> callback, bool alwaysBlocksIdle)
        {
            var timer = new LooperTimer
            {
                Interval = interval,
                Callback = callback,
                AlwaysBlocksIdle = alwaysBlocksIdle,
            };
            lock (_gate)
            {
                timer.Due = Now + interval;
                _timers.Add(timer);
                Monitor.PulseAll(_gate);
            }
            return timer;
        }

        internal void CancelTimer(LooperTimer timer)
        {
            lock (_gate)
            {
                timer.Cancelled = true;
                _timers.Remove(timer);
                Monitor.PulseAll(_gate);
            }
        }

        TimeSpan Now => _clock.Elapsed;

        static TimeSpan Min(TimeSpan a, TimeSpan b) => a < b ? a : b;

        static Looper Current()
        {
            var looper = t_current;
            if (looper == null)
                throw new InvalidOperationException("No Looper on this thread: call Looper.Prepare() first.");
            return looper;
        }

        // Runs one queued action or one due timer. False when nothing is ready.
        bool RunOne()
        {
            Action action = null;
            LooperTimer timer = null;
            lock (_gate)
            {
                if (_queue.Count > 0)
                {
                    action = _queue.Dequeue();
                }
                else
                {
                    var now = Now;
                    foreach (var t in _timers)
                    {
                        if (t.Due <= now && (timer == null || t.Due < timer.Due))
                            timer = t;
                    }
                    if (timer == null)
                        return false;
                    _timers.Remove(timer);
                }
            }

            if (SynchronizationContext.Current != _context)
                SynchronizationContext.SetSynchronizationContext(_context);

            if (action != null)
            {
                action();
                return true;
            }

            var again = timer.Callback();
            timer.Fired = true;
            lock (_gate)
            {
                if (again && !timer.Cancelled)
                {
                    timer.Due = Now + timer.Interval;
                    _timers.Add(timer);
                }
            }
            return true;
        }

        bool IsIdle()
        {
            lock (_gate)
            {
                if (_queue.Count > 0 || _pendingOperations > 0)
                    return false;
                var horizon = Now + IdleHorizon;
                foreach (var t in _timers)
                {
                    if ((t.AlwaysBlocksIdle || !t.Fired) && t.Due <= horizon)
                        return false;
                }
                return true;
            }
        }

        void WaitForWork(TimeSpan max)
        {
            lock (_gate)
            {
                if (_queue.Count > 0 || _quit)
                    return;
                var wait = max;
                foreach (var t in _timers)
                {
                    var untilDue = t.Due - Now;
                    if (untilDue <= TimeSpan.Zero)
                        return;
                    if (wait == Timeout.InfiniteTimeSpan || untilDue < wait)
                        wait = untilDue;
                }
                if (wait == Timeout.InfiniteTimeSpan)
                    Monitor.Wait(_gate);
                else if (wait > TimeSpan.Zero)
                    Monitor.Wait(_gate, wait);
            }
        }

        void OperationStarted() => Interlocked.Increment(ref _pendingOperations);

        void OperationCompleted()
        {
            lock (_gate)
            {
                Interlocked.Decrement(ref _pendingOperations);
                Monitor.PulseAll(_gate);
            }
        }

        internal sealed class LooperTimer
        {
            internal TimeSpan Due;
            internal TimeSpan Interval;
            internal Func<bool> Callback;
            internal bool AlwaysBlocksIdle;
            internal bool Fired;
            internal bool Cancelled;
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                System.Exception error = null;
                using (var done = new ManualResetEventSlim())
                {
                    _looper.Post(() =>
                    {
                        try { d(state); }
                        catch (System.Exception e) { error = e; }
                        finally { done.Set(); }
                    });
                    done.Wait();
                }
                if (error != null)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }

            public override void OperationStarted() => _looper.OperationStarted();

            public override void OperationCompleted() => _looper.OperationCompleted();

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
