// Stand-in for the Silverlight 5 runtime's dispatcher: one thread, real time. Queued work runs
// in due order while the host runs it; what it throws goes to Application.UnhandledException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly List<(DateTime Due, Action Work)> listQueue = new List<(DateTime Due, Action Work)>();

        public void BeginInvoke(Action work) { Post(TimeSpan.Zero, work); }

        internal void Post(TimeSpan delay, Action work) { listQueue.Add((DateTime.UtcNow + delay, work)); }

        /// <summary>
        /// The host's call: runs what falls due within the given time, then returns.
        /// </summary>
        public void Run(TimeSpan time)
        {
            DateTime end = DateTime.UtcNow + time;
            while (true)
            {
                var next = listQueue.OrderBy(item => item.Due).FirstOrDefault();
                DateTime due = listQueue.Count > 0 && next.Due < end ? next.Due : end;
                TimeSpan wait = due - DateTime.UtcNow;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                if (due == end) return;
                listQueue.Remove(next);
                try
                {
                    next.Work();
                }
                catch (Exception ex)
                {
                    Application.Current.RaiseUnhandledException(ex);
                }
            }
        }
    }

    public class DispatcherTimer
    {
        private int iRun;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            int run = ++iRun;
            Schedule(run);
        }

        public void Stop() { iRun++; }

        private void Schedule(int run)
        {
            Deployment.Current.Dispatcher.Post(Interval, () =>
            {
                if (run != iRun) return;
                Schedule(run);
                Tick?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
