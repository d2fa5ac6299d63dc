// Stand-in for OpenNETCF's LargeIntervalTimer (OpenNETCF is not served by any registry): raises
// Tick first at FirstEventTime, then every Interval unless OneShot, on a thread-pool thread.
using System;
using System.Threading;

namespace OpenNETCF.WindowsCE
{
    public class LargeIntervalTimer : IDisposable
    {
        private Timer timer;
        private bool enabled;

        public event EventHandler Tick;

        public DateTime FirstEventTime { get; set; }
        public TimeSpan Interval { get; set; }
        public bool OneShot { get; set; }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                lock (this)
                {
                    enabled = value;
                    if (timer != null)
                    {
                        timer.Dispose();
                        timer = null;
                    }
                    if (value)
                    {
                        TimeSpan due = FirstEventTime - DateTime.Now;
                        timer = new Timer(OnTimer, null, due < TimeSpan.Zero ? TimeSpan.Zero : due,
                            OneShot ? Timeout.InfiniteTimeSpan : Interval);
                    }
                }
            }
        }

        private void OnTimer(object state)
        {
            if (OneShot)
                enabled = false;
            EventHandler tick = Tick;
            if (tick != null)
                tick(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Enabled = false;
        }
    }
}
