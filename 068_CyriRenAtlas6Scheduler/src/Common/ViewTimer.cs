/*
 * Adapts a WPF DispatcherTimer to the scheduler's ITimer: Start and Stop pass through, Interval is
 * forwarded to the inner timer, and each tick calls the Tick action on the dispatcher that created
 * the timer. A null Tick is ignored.
 */
using System;
using System.Windows.Threading;

namespace CyriRen.Atlas6.Scheduler.Common {
    public class ViewTimer : MVM.Scheduler.ITimer {
        private TimeSpan _interval;

        public ViewTimer() {
            InternalTimer = new DispatcherTimer();
            InternalTimer.Tick += OnTick;
        }

        private void OnTick(object sender, EventArgs e) {
            Tick?.Invoke();
        }

        public void Start() {
            InternalTimer.Start();
        }

        public void Stop() {
            InternalTimer.Stop();
        }

        public Action Tick { get; set; }

        public TimeSpan Interval {
            get => _interval;

            set {
                _interval = value;
                InternalTimer.Interval = value;
            }
        }

        public DispatcherTimer InternalTimer { get; set; }
    }
}
