/*
 * Runs an action once after a set number of seconds, using a DispatcherTimer on the thread that
 * calls Start. Start creates the timer only when none exists, so calling it again while waiting
 * neither restarts nor extends the wait. On the first tick the timer stops and is discarded, then
 * the action runs. After that, or after Stop, the next Start begins a fresh countdown.
 */
using System;
using System.Windows.Threading;

namespace calviVik.Support
{
    public class TimeoutTimer
    {
        Action _action;
        DispatcherTimer _timer;
        /// <summary>
        /// Whole seconds. For example, 90 makes the TimeSpan 1 minute 30 seconds.
        /// </summary>
        int _timeoutIntervalSeconds;

        public TimeoutTimer(Action action, int timeoutIntervalSeconds)
        {
            _timeoutIntervalSeconds = timeoutIntervalSeconds;
            _action = action;
        }
        public void Start()
        {
            Global.log.TraceIn();
            // A second Start while a countdown is pending is ignored, so the original deadline
            // stands.
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Interval = new TimeSpan(0, 0, _timeoutIntervalSeconds);
                _timer.Tick += Timeout_Tick;
                _timer.Start();
            }
            Global.log.TraceOut();
        }
        public void Timeout_Tick(object sender, EventArgs e)
        {
            // Stopping before invoking the action makes the timer fire only once, and lets the
            // action call Start to schedule another run.
            Stop();
            if (_action != null)
            {
                _action();
            }
        }
        public void Stop()
        {
            Global.log.TraceIn();
            if (_timer != null)
            {
                _timer.Stop();
                // Unhooking the handler and clearing the field lets Start build a new timer next
                // time.
                _timer.Tick -= Timeout_Tick;
                _timer = null;
            }
            Global.log.TraceOut();
        }
        //https://msdn.microsoft.com/en-us/library/b1yfkh5e.aspx - note 'Finalize' in the C# specification is called a destructor not a finalizer
        ~TimeoutTimer()
        {
            // Stop is called from the finalizer thread here, so any exception it raises is
            // swallowed rather than crashing the process.
            try
            {
                Stop();
            }
            catch
            {
                // nothing to do
            }
        }
    }
}
