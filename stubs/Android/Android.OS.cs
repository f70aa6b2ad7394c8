// Stand-in for Android.OS: the bundle, the build facts and the main looper. The looper is one
// main thread that runs posted work in order and carries a SynchronizationContext, so an await
// begun on it resumes on it, as on Android.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        M = 23
    }

    public static class Build
    {
        public static string Serial { get; set; } = "stand-in-device-0001";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
        }
    }

    public sealed class Looper
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        public static Looper MainLooper { get; private set; }

        private Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        /// <summary>
        /// Starts the main thread once; later calls return the same looper.
        /// </summary>
        public static Looper PrepareMainLooper()
        {
            lock (typeof(Looper))
                return MainLooper ?? (MainLooper = new Looper());
        }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        public void Post(Action action)
        {
            queue.Add(action);
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.WriteLine("main thread: " + e);
                }
            }
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly Looper looper;

            public MainThreadContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                looper.Post(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
