// Stand-in for Android.OS of Mono.Android: the build of an emulated phone, the main looper (the UI thread of the
// host, with its message queue), handlers, bundles and the process.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
    }

    /// <summary>The device: an Android 10 emulator (AOSP image), which is what this host is.</summary>
    public static class Build
    {
        public static string Brand => "generic";
        public static string Manufacturer => "unknown";
        public static string Model => "Android SDK built for x86_64";
        public static string Fingerprint => "generic/sdk_phone_x86_64/generic_x86_64:10/QSR1.190920.001/5891938:userdebug/test-keys";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
            public static string Release => "10";
        }
    }

    /// <summary>Saved instance state handed to OnCreate; a fresh start has none.</summary>
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>Killing this process ends the host; other ids are not ours to kill.</summary>
        public static void KillProcess(int pid)
        {
            if (pid != MyPid())
                return;
            Runtime.HostDevice.Output.WriteLine("[os] process killed");
            Runtime.HostDevice.Output.Flush();
            System.Environment.Exit(0);
        }
    }

    /// <summary>Android's environment paths; nothing of it is called.</summary>
    public static class Environment
    {
    }

    /// <summary>
    /// A thread's message loop. The main looper is the UI thread: PrepareMainLooper on the thread that will run it,
    /// then Loop, which runs the posted messages in time order until Quit.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic] static Looper current;
        static Looper mainLooper;

        Looper()
        {
            Thread = Thread.CurrentThread;
            Queue = new MessageQueue();
        }

        public static Looper MainLooper => mainLooper;

        public Thread Thread { get; }

        public MessageQueue Queue { get; }

        public bool IsCurrentThread => Thread == Thread.CurrentThread;

        public static Looper MyLooper() => current;

        public static void Prepare()
        {
            if (current != null)
                throw new InvalidOperationException("Only one Looper may be created per thread");
            current = new Looper();
        }

        public static void PrepareMainLooper()
        {
            Prepare();
            if (mainLooper != null)
                throw new InvalidOperationException("The main Looper has already been prepared.");
            mainLooper = current;
        }

        /// <summary>Runs the queue of this thread's looper; await continuations on it come back to it.</summary>
        public static void Loop()
        {
            var looper = current ?? throw new InvalidOperationException("No Looper; Looper.prepare() wasn't called on this thread.");
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(looper));
            looper.Queue.Run();
        }

        public void Quit() => Queue.Quit();

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Queue.Enqueue(() => d(state), 0);

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    looper.Queue.Enqueue(() =>
                    {
                        try { d(state); }
                        finally { done.Set(); }
                    }, 0);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>The looper's messages, kept in order of due time (then of posting).</summary>
    public sealed class MessageQueue : Java.Lang.Object
    {
        public interface IIdleHandler
        {
            /// <summary>Called when the queue has run out of due messages; false removes the handler.</summary>
            bool QueueIdle();
        }

        readonly object gate = new object();
        readonly SortedDictionary<(long due, long seq), Action> messages = new SortedDictionary<(long, long), Action>();
        readonly List<IIdleHandler> idleHandlers = new List<IIdleHandler>();
        long sequence;
        bool running;
        bool quit;

        /// <summary>True when nothing is running and no message is due now.</summary>
        public bool IsIdle
        {
            get
            {
                lock (gate)
                {
                    return !running && !HasDueMessage() && (idleRan || idleHandlers.Count == 0);
                }
            }
        }

        /// <summary>For the host: true while a message (or an idle handler) runs on the looper's thread.</summary>
        public bool IsRunning
        {
            get
            {
                lock (gate)
                {
                    return running;
                }
            }
        }

        /// <summary>Thrown on the looper thread by a message; the loop reports it and goes on.</summary>
        public event EventHandler<Exception> UncaughtException;

        public void AddIdleHandler(IIdleHandler handler)
        {
            lock (gate)
            {
                idleHandlers.Add(handler);
            }
        }

        internal void Enqueue(Action action, long delayMillis)
        {
            lock (gate)
            {
                messages.Add((Now() + Math.Max(0, delayMillis), sequence++), action);
                Monitor.PulseAll(gate);
            }
        }

        internal void Quit()
        {
            lock (gate)
            {
                quit = true;
                Monitor.PulseAll(gate);
            }
        }

        internal void Run()
        {
            while (true)
            {
                Action next = null;
                IIdleHandler[] idle = null;
                lock (gate)
                {
                    while (next == null && idle == null)
                    {
                        if (quit)
                            return;
                        if (HasDueMessage())
                        {
                            var first = FirstKey();
                            next = messages[first];
                            messages.Remove(first);
                        }
                        else if (!idleRan && idleHandlers.Count > 0)
                        {
                            idle = idleHandlers.ToArray();
                        }
                        else
                        {
                            int wait = messages.Count == 0 ? Timeout.Infinite : (int)Math.Max(1, FirstKey().due - Now());
                            Monitor.Wait(gate, wait);
                        }
                    }
                    running = true;
                }
                try
                {
                    if (next != null)
                        next();
                    else
                        foreach (var handler in idle)
                            if (!handler.QueueIdle())
                                lock (gate) { idleHandlers.Remove(handler); }
                }
                catch (Exception exception)
                {
                    if (UncaughtException != null)
                        UncaughtException(this, exception);
                    else
                        Runtime.HostDevice.Output.WriteLine("[crash] " + exception);
                }
                finally
                {
                    lock (gate)
                    {
                        // The idle handlers run once each time the queue runs dry, and again only after a message ran.
                        idleRan = next == null;
                        running = false;
                        Monitor.PulseAll(gate);
                    }
                }
            }
        }

        bool idleRan = true;

        bool HasDueMessage() => messages.Count > 0 && FirstKey().due <= Now();

        (long due, long seq) FirstKey()
        {
            using (var e = messages.Keys.GetEnumerator())
            {
                e.MoveNext();
                return e.Current;
            }
        }

        static long Now() => System.Environment.TickCount64;
    }

    /// <summary>Posts work to a looper's queue.</summary>
    public class Handler : Java.Lang.Object
    {
        readonly Looper looper;

        public Handler(Looper looper)
        {
            this.looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        public Looper Looper => looper;

        public bool Post(Action action)
        {
            looper.Queue.Enqueue(action, 0);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            looper.Queue.Enqueue(action, delayMillis);
            return true;
        }
    }
}
