// Stands in for the Android main thread (Looper/Handler) that Xamarin.Forms and the app post to; also tells the device when the app has settled.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Android.StandIn;

namespace Xamarin.Forms.Platform.Android
{
    public static class MainLoop
    {
        static readonly BlockingCollection<(SendOrPostCallback cb, object state)> iq = new BlockingCollection<(SendOrPostCallback, object)>();
        static Thread ithread;
        static int irunning, ihttp;
        static long ilast_change = Environment.TickCount64; // last time the loop ran something, or a request started or ended
        static readonly Queue<long> iruns = new Queue<long>(); // when recent work items ran (light periodic work: a Task.Delay poll)

        /// <summary>Errors thrown by work on the main thread (the app would crash on a phone); the device shows and clears them.</summary>
        public static readonly List<string> Errors = new List<string>();
        /// <summary>Runs on the main thread each time its queue has emptied (as Android lays out after its messages).</summary>
        public static event Action Idle;
        public static bool IsMainThread => Thread.CurrentThread == ithread;

        /// <summary>Starts the loop thread and makes it the phone's main thread (Phone.Post).</summary>
        public static void Start()
        {
            if (ithread != null) return;
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            ithread = new Thread(Run) { IsBackground = true, Name = "main" };
            ithread.Start();
            Phone.Post = Post;
        }

        public static void Post(Action a) => Post(_ => a(), null);

        static void Post(SendOrPostCallback cb, object state) => iq.Add((cb, state));

        /// <summary>Runs f on the main thread and returns its result (exceptions come back to the caller).</summary>
        public static T Invoke<T>(Func<T> f)
        {
            if (IsMainThread) return f();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ => { try { result = f(); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
                done.Wait();
            }
            if (error != null) throw error;
            return result;
        }

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            while (true)
            {
                if (!iq.TryTake(out var item, 50)) continue;
                Execute(() => item.cb(item.state), true);
                if (iq.Count == 0) Execute(() => Idle?.Invoke(), false);
            }
        }

        static void Execute(Action a, bool ab_item)
        {
            Interlocked.Exchange(ref irunning, 1);
            try { a(); }
            catch (Exception e)
            {
                Console.Error.WriteLine("main thread: " + e);
                lock (Errors) Errors.Add(e.GetType().Name + ": " + e.Message);
            }
            finally
            {
                long now = Environment.TickCount64;
                if (ab_item) lock (iruns) { iruns.Enqueue(now); }
                Interlocked.Exchange(ref ilast_change, now);
                Interlocked.Exchange(ref irunning, 0);
            }
        }

        static bool Quiet => iq.Count == 0 && Volatile.Read(ref irunning) == 0 && Volatile.Read(ref ihttp) == 0 && Volatile.Read(ref Phone.Busy) == 0;

        /// <summary>
        /// Waits until the app has settled: main queue empty, nothing running on it, no HTTP request in flight and
        /// Phone.Busy 0, for ai_quiet_ms; or, for a whole second, only light periodic work on the main thread (an
        /// awaited Task.Delay poll) with no request or background work. Returns false when ai_max_ms passed first.
        /// </summary>
        public static bool WaitSettled(int ai_quiet_ms = 250, int ai_max_ms = 30000)
        {
            long start = Environment.TickCount64, last_busy = start;
            while (true)
            {
                Thread.Sleep(10);
                long now = Environment.TickCount64;
                if (Volatile.Read(ref ihttp) != 0 || Volatile.Read(ref Phone.Busy) != 0) last_busy = now;
                if (Quiet && now - Interlocked.Read(ref ilast_change) >= ai_quiet_ms) return true;
                int li_recent;
                lock (iruns)
                {
                    while (iruns.Count > 0 && iruns.Peek() < now - 1000) iruns.Dequeue();
                    li_recent = iruns.Count;
                }
                if (Quiet && now - last_busy >= 1000 && li_recent <= 20) return true;
                if (now - start >= ai_max_ms) return false;
            }
        }

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(d, state);
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Counts HTTP requests in flight (HttpClient, and WebClient through it) from the HttpClient diagnostics events.</summary>
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener l)
            {
                if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this, (name, a, b) => true);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref ihttp);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref ihttp);
                else return;
                Interlocked.Exchange(ref ilast_change, Environment.TickCount64);
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }
}
