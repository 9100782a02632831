using System;
using System.Timers;

namespace MelreLor
{
    /// <summary>
    /// One-shot countdown. When the interval elapses the timer stops and CountDownEnd is raised on
    /// a thread-pool thread, so handlers that touch controls must marshal to the UI thread.
    /// </summary>
    class CountDownTimer
    {
        Timer timer;

        double interval;

        bool elapsed;

        public bool Test { get { return GetType() == typeof(CountDownTimer); } }

        /// <summary>
        /// True only after the countdown fired. Stop() leaves it false.
        /// </summary>
        public bool Stopped { get { return elapsed; } }

        public CountDownTimer(double d, bool start = true)
        {
            timer = new Timer();
            timer.Elapsed += timer_Elapsed;

            interval = d;

            if (start)
            {
                Start(d);
            }
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            elapsed = true;

            timer.Stop();

            if (CountDownEnd != null)
            {
                CountDownEnd(sender, e);
            }
        }

        /// <summary>
        /// The interval is in milliseconds and must be above 0, or setting Timer.Interval throws.
        /// </summary>
        public void Start(double d)
        {
            elapsed = false;

            interval = d;
            timer.Interval = interval;
            timer.Start();
        }

        public void Start()
        {
            Start(interval);
        }

        public void Stop()
        {
            timer.Stop();
        }

        public event EventHandler CountDownEnd;
    }
}
