// Stand-in for Silverlight for Windows Phone: System.Windows.Threading (Dispatcher, DispatcherTimer), the UI thread's
// SynchronizationContext and System.Windows.Media.CompositionTarget; the pump that runs them on the device's thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Media;

namespace System.Windows.Threading
{
    /// <summary>
    /// The app's one work queue. It runs on the thread that calls the device (StandIn.Device).
    /// </summary>
    public sealed class Dispatcher
    {
        /// <summary>
        /// One Dispatcher serves the whole process, and its thread is whichever thread last called
        /// Enter. In Silverlight the dispatcher belongs to the application's UI thread.
        /// </summary>
        private static readonly Dispatcher current = new Dispatcher();

        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly AutoResetEvent signal = new AutoResetEvent(false);
        private readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();
        private readonly DispatcherSynchronizationContext context;
        private Thread thread;
        private int pendingOperations;

        private Dispatcher()
        {
            this.context = new DispatcherSynchronizationContext(this);
        }

        internal static Dispatcher Current
        {
            get { return current; }
        }

        public bool CheckAccess()
        {
            // Until Enter has run, no thread is recorded, so every thread is given access.
            // Silverlight answers true only on the UI thread.
            return this.thread == null || this.thread == Thread.CurrentThread;
        }

        /// <summary>
        /// Both BeginInvoke overloads return nothing here, where Silverlight's return a
        /// DispatcherOperation that can be watched or aborted.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (this.queue)
            {
                this.queue.Enqueue(a);
            }
            this.signal.Set();
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            this.BeginInvoke(new Action(() =>
            {
                try
                {
                    d.DynamicInvoke(args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }));
        }

        internal void Enter()
        {
            this.thread = Thread.CurrentThread;
            if (SynchronizationContext.Current != this.context)
            {
                SynchronizationContext.SetSynchronizationContext(this.context);
            }
        }

        internal void OperationStarted()
        {
            Interlocked.Increment(ref this.pendingOperations);
        }

        internal void OperationCompleted()
        {
            Interlocked.Decrement(ref this.pendingOperations);
            this.signal.Set();
        }

        internal void AddTimer(DispatcherTimer timer)
        {
            lock (this.timers)
            {
                if (!this.timers.Contains(timer))
                {
                    this.timers.Add(timer);
                }
            }
        }

        internal void RemoveTimer(DispatcherTimer timer)
        {
            lock (this.timers)
            {
                this.timers.Remove(timer);
            }
        }

        internal bool IsIdle
        {
            get
            {
                lock (this.queue)
                {
                    if (this.queue.Count > 0)
                    {
                        return false;
                    }
                }
                return Volatile.Read(ref this.pendingOperations) == 0 && !LayoutManager.NeedsLayout && !CompositionTarget.HasHandlers;
            }
        }

        internal void Reset()
        {
            lock (this.queue)
            {
                this.queue.Clear();
            }
            lock (this.timers)
            {
                foreach (DispatcherTimer timer in this.timers)
                {
                    timer.IsEnabled = false;
                }
                this.timers.Clear();
            }
            Interlocked.Exchange(ref this.pendingOperations, 0);
            CompositionTarget.Reset();
        }

        internal bool PumpOnce()
        {
            bool worked = false;
            int count;
            lock (this.queue)
            {
                count = this.queue.Count;
            }
            for (int i = 0; i < count; i++)
            {
                Action action;
                lock (this.queue)
                {
                    if (this.queue.Count == 0)
                    {
                        break;
                    }
                    action = this.queue.Dequeue();
                }
                Run(action);
                worked = true;
            }
            DispatcherTimer[] due;
            lock (this.timers)
            {
                due = this.timers.ToArray();
            }
            foreach (DispatcherTimer timer in due)
            {
                if (timer.IsEnabled && timer.Due <= DateTime.UtcNow)
                {
                    timer.Due = DateTime.UtcNow + timer.Interval;
                    Run(timer.RaiseTick);
                    worked = true;
                }
            }
            if (LayoutManager.NeedsLayout)
            {
                Run(LayoutManager.UpdateLayout);
                worked = true;
            }
            if (CompositionTarget.HasHandlers)
            {
                Run(CompositionTarget.RaiseFrame);
                worked = true;
            }
            return worked;
        }

        internal void Wait()
        {
            this.signal.WaitOne(5);
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (!Application.RaiseUnhandledException(e))
                {
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// The UI thread's SynchronizationContext: posts into the dispatcher's queue and counts operations.
    /// </summary>
    internal sealed class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        internal DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Only Post is overridden. Send falls back to the base SynchronizationContext, which runs
        /// the callback at once on the calling thread instead of on the dispatcher's thread.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            this.dispatcher.BeginInvoke(new Action(() => d(state)));
        }

        public override void OperationStarted()
        {
            this.dispatcher.OperationStarted();
        }

        public override void OperationCompleted()
        {
            this.dispatcher.OperationCompleted();
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    /// <summary>
    /// Raises Tick every Interval (real time) through the dispatcher's pump while enabled.
    /// </summary>
    public class DispatcherTimer
    {
        public event EventHandler Tick;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get; internal set; }

        internal DateTime Due { get; set; }

        public void Start()
        {
            this.IsEnabled = true;
            this.Due = DateTime.UtcNow + this.Interval;
            Dispatcher.Current.AddTimer(this);
        }

        public void Stop()
        {
            this.IsEnabled = false;
            Dispatcher.Current.RemoveTimer(this);
        }

        internal void RaiseTick()
        {
            if (this.Tick != null)
            {
                this.Tick(this, EventArgs.Empty);
            }
        }
    }
}

namespace System.Windows.Media
{
    /// <summary>
    /// Raises Rendering once a pump round (a frame) while it has handlers.
    /// </summary>
    public static class CompositionTarget
    {
        private static EventHandler rendering;

        public static event EventHandler Rendering
        {
            add { rendering += value; }
            remove { rendering -= value; }
        }

        internal static bool HasHandlers
        {
            get { return rendering != null; }
        }

        /// <summary>
        /// Rendering fires once per pump round with EventArgs.Empty, not at the display's frame
        /// rate with RenderingEventArgs as in Silverlight.
        /// </summary>
        internal static void RaiseFrame()
        {
            EventHandler handler = rendering;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }

        internal static void Reset()
        {
            rendering = null;
        }
    }
}
