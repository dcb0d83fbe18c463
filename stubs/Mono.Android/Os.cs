// Stand-in for Android's main thread (Android.OS.Looper) and Bundle: one thread runs the app's UI
// work in order, and async continuations started there come back to it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// Bundle has no members in this stub, unlike Android's, which stores keyed values.
    /// </summary>
    public class Bundle : Java.Lang.Object
    {
    }

    public sealed class Looper
    {
        public static Looper MainLooper { get; } = new Looper();

        readonly BlockingCollection<Action> _Queue = new BlockingCollection<Action>();
        readonly Thread _Thread;

        Looper()
        {
            _Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _Thread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == _Thread;

        public void Post(Action action)
        {
            _Queue.Add(action);
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            foreach (Action action in _Queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // The exception is printed and the loop goes on, unlike Android, where an
                    // uncaught exception on the main thread ends the process.
                    Console.WriteLine("FATAL EXCEPTION: main\n" + e);
                }
            }
        }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper _Looper;

            public LooperContext(Looper looper)
            {
                _Looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _Looper.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_Looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    _Looper.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
