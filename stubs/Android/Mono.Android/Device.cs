// Stand-in of the Android host: the device's data folder and its main thread (the loop that runs the UI work).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace StockRF.Device
{
    /// <summary>Files and folders under the device data folder (Xamarin.Essentials stand-in's DeviceFolder.Root).</summary>
    public static class DeviceFolder
    {
        public static string Folder(params string[] parts)
        {
            var folder = System.IO.Path.Combine(new[] { StockRF.AndroidStandIn.DeviceFolder.Root }.Concat(parts).ToArray());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Read(string name, string otherwise) => StockRF.AndroidStandIn.DeviceFolder.Read(name, otherwise);
    }

    /// <summary>The main thread: work posted from anywhere runs on the thread that runs the loop.</summary>
    public static class MainLoop
    {
        class Work { public long Due; public Action Run; }
        static readonly List<Work> queue = new List<Work>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static Thread thread;
        public static readonly List<string> Errors = new List<string>();
        public static bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>Makes the calling thread the main thread (once).</summary>
        public static void Attach()
        {
            if (!IsMainThread) Reset();
        }

        /// <summary>A new start: the calling thread is the main thread, with no work left from before.</summary>
        public static void Reset()
        {
            lock (queue) queue.Clear();
            operations = 0;
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
        }

        public static void Post(Action run, long delayMs = 0)
        {
            lock (queue)
            {
                queue.Add(new Work { Due = clock.ElapsedMilliseconds + delayMs, Run = run });
                Monitor.PulseAll(queue);
            }
        }

        static int operations;

        /// <summary>Runs due work until none has run for quietMs and no async void work is under way (or it waits for the user,
        /// or nothing has run for 8 s), or maxMs have passed.</summary>
        public static void RunUntilIdle(int quietMs, int maxMs, Func<bool> userTurn)
        {
            long start = clock.ElapsedMilliseconds, last = start;
            bool Idle(long quiet) => quiet >= quietMs && (operations == 0 || quiet >= 8000 || userTurn());
            while (clock.ElapsedMilliseconds - start < maxMs && !Idle(clock.ElapsedMilliseconds - last))
            {
                Work next;
                lock (queue)
                {
                    next = queue.FirstOrDefault(w => w.Due <= clock.ElapsedMilliseconds);
                    if (next != null) queue.Remove(next); else Monitor.Wait(queue, 10);
                }
                if (next == null) continue;
                try { next.Run(); }
                catch (Exception e) { Errors.Add(e.ToString()); Console.Error.WriteLine(e); }
                last = clock.ElapsedMilliseconds;
            }
        }

        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) { d(state); return; }
                var done = new ManualResetEventSlim();
                MainLoop.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
            public override SynchronizationContext CreateCopy() => this;
            public override void OperationStarted() => Interlocked.Increment(ref operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        }
    }
}
