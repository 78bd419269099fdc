// Part of the phone stand-in: the phone's single main (UI) thread, a loop that runs what is posted to it,
// with the synchronization context that lets the app's awaits come back to it, as on a phone.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Elrivan.Phone
{
    class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> mQueue = new BlockingCollection<Action>();
        readonly Thread mThread;
        int mBusy;

        public MainThread()
        {
            mThread = new Thread(Run) { IsBackground = true, Name = "main" };
            mThread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == mThread;

        /// <summary>True while something is queued or running, or an async void method begun here has not ended.</summary>
        public bool IsBusy => Volatile.Read(ref mBusy) > 0;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override void OperationStarted() => Interlocked.Increment(ref mBusy);

        public override void OperationCompleted() => Interlocked.Decrement(ref mBusy);

        public override SynchronizationContext CreateCopy() => this;

        public void Enqueue(Action action)
        {
            Interlocked.Increment(ref mBusy);
            try
            {
                mQueue.Add(action);
            }
            catch (InvalidOperationException)
            {
                // The phone is switched off: nothing runs any more.
                Interlocked.Decrement(ref mBusy);
            }
        }

        /// <summary>Runs the action on the main thread and waits for it; its exception is thrown here.</summary>
        public void Invoke(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try { action(); }
                    catch (Exception exc) { error = exc; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public void Stop() => mQueue.CompleteAdding();

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in mQueue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception exc)
                {
                    Console.WriteLine($"[phone] the main thread threw: {exc}");
                }
                finally
                {
                    Interlocked.Decrement(ref mBusy);
                }
            }
        }
    }
}
