// Stands in for the phone platform (Android/iOS can't be had here): no renderer, no window.
// The phone's main (UI) thread: one thread that runs posted actions, timer ticks and async
// continuations (it is their SynchronizationContext) and the typed commands, one at a time.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Phone;

sealed class MainLoop : SynchronizationContext
{
    sealed class Timer
    {
        public DateTime Due;
        public TimeSpan Interval;
        public Func<bool> Tick;
    }

    readonly object _gate = new object();
    readonly Queue<Action> _queue = new Queue<Action>();
    readonly List<Timer> _timers = new List<Timer>();
    readonly Thread _thread;
    bool _busy;
    DateTime _lastWork = DateTime.UtcNow;

    /// <summary>Runs after every action: what a platform does between frames (enable, lay out, appear).</summary>
    public Action AfterEach;

    /// <summary>Gets what an action threw (an app crash on a real phone).</summary>
    public Action<Exception> OnError;

    public MainLoop()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "phone main thread" };
        _thread.Start();
    }

    public bool IsMainThread => Thread.CurrentThread == _thread;

    public override SynchronizationContext CreateCopy() => this;

    public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

    public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

    public void Enqueue(Action action)
    {
        lock (_gate)
        {
            _queue.Enqueue(action);
            Monitor.PulseAll(_gate);
        }
    }

    /// <summary>Device.StartTimer: the callback runs on this thread every interval while it returns true.</summary>
    public void StartTimer(TimeSpan interval, Func<bool> tick)
    {
        lock (_gate)
        {
            _timers.Add(new Timer { Due = DateTime.UtcNow + interval, Interval = interval, Tick = tick });
            Monitor.PulseAll(_gate);
        }
    }

    /// <summary>Runs the action on this thread and waits for it; rethrows what it threw.</summary>
    public void Invoke(Action action)
    {
        if (IsMainThread)
        {
            action();
            return;
        }
        Exception error = null;
        var done = new ManualResetEventSlim();
        Enqueue(() =>
        {
            try { action(); }
            catch (Exception e) { error = e; }
            finally { done.Set(); }
        });
        done.Wait();
        if (error != null)
            ExceptionDispatchInfo.Capture(error).Throw();
    }

    /// <summary>
    /// Waits (on another thread) until the loop has had nothing to do for the quiet time and
    /// busy() is false, or until max has passed.
    /// </summary>
    public void Settle(Func<bool> busy, TimeSpan quiet, TimeSpan max)
    {
        DateTime end = DateTime.UtcNow + max;
        while (DateTime.UtcNow < end)
        {
            bool idle;
            lock (_gate)
                idle = !_busy && _queue.Count == 0 && DateTime.UtcNow - _lastWork >= quiet;
            if (idle && !busy())
                return;
            Thread.Sleep(10);
        }
    }

    void Run()
    {
        SetSynchronizationContext(this);
        while (true)
        {
            Action next;
            lock (_gate)
            {
                while (true)
                {
                    DateTime now = DateTime.UtcNow;
                    for (int i = 0; i < _timers.Count; i++)
                    {
                        if (_timers[i].Due > now)
                            continue;
                        Timer timer = _timers[i];
                        _timers.RemoveAt(i--);
                        _queue.Enqueue(() =>
                        {
                            if (timer.Tick())
                                StartTimer(timer.Interval, timer.Tick);
                        });
                    }
                    if (_queue.Count > 0)
                    {
                        next = _queue.Dequeue();
                        _busy = true;
                        break;
                    }
                    TimeSpan wait = Timeout.InfiniteTimeSpan;
                    foreach (Timer timer in _timers)
                        if (wait == Timeout.InfiniteTimeSpan || timer.Due - now < wait)
                            wait = timer.Due - now;
                    Monitor.Wait(_gate, wait == Timeout.InfiniteTimeSpan || wait > TimeSpan.Zero ? wait : TimeSpan.Zero);
                }
            }
            try { next(); }
            catch (Exception e) { OnError?.Invoke(e); }
            try { AfterEach?.Invoke(); }
            catch (Exception e) { OnError?.Invoke(e); }
            lock (_gate)
            {
                _busy = false;
                _lastWork = DateTime.UtcNow;
            }
        }
    }
}
