using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A job's worker as the tests run it: on a pool thread while the test's thread, the forms' thread,
    /// answers the worker's calls to its window; or with a plain (pool) synchronization context, so that
    /// a form's background worker reports back on a pool thread of its own, not through the test runner's
    /// threads (which the waiting test holds) nor a forms context of another test's thread.
    /// </summary>
    public static class Workers
    {
        // A type of its own: a form made on this thread replaces a context of exactly SynchronizationContext's
        // type with its forms context (and so would take the worker's reports back to this thread).
        class PoolContext : SynchronizationContext { }

        /// <summary>Waits for a run on a pool thread, the forms' messages pumped meanwhile.</summary>
        public static void Pump(Task run)
        {
            while (!run.Wait(20))
                Application.DoEvents();
        }

        /// <summary>Runs the job with a plain synchronization context, then puts the test thread's back.</summary>
        public static void OnPoolContext(Action job)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new PoolContext());
            try { job(); }
            finally { SynchronizationContext.SetSynchronizationContext(context); }
        }

        /// <summary>Starts a form's background worker (start) on a pool context and waits up to a minute for its end.</summary>
        public static void RunToCompletion(BackgroundWorker worker, Action start)
        {
            bool completed = false;
            // Added after the form's own handler, so it runs once the form has taken the result.
            worker.RunWorkerCompleted += (s, e) => completed = true;
            OnPoolContext(() =>
            {
                start();
                var clock = Stopwatch.StartNew();
                do { Application.DoEvents(); } while (!completed && clock.Elapsed.TotalSeconds < 60);
            });
            Assert.True(completed);
        }
    }
}
