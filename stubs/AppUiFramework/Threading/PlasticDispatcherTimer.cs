// Stand-in for the maker's AppUiFramework timers: a timer that ticks on the UI thread, and the
// builder that hands them out.
using System;

using Avalonia.Threading;

namespace AppUiFramework.Threading
{
    public class PlasticDispatcherTimer
    {
        public event EventHandler Tick;

        public PlasticDispatcherTimer(int intervalMs)
        {
            mTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(intervalMs) };
            mTimer.Tick += (sender, e) => Tick?.Invoke(this, e);
        }

        public void Start()
        {
            mTimer.Start();
        }

        public void Stop()
        {
            mTimer.Stop();
        }

        readonly DispatcherTimer mTimer;
    }

    public class PlasticTimerBuilder
    {
        public static PlasticTimerBuilder Get()
        {
            return mInstance;
        }

        public PlasticDispatcherTimer Build(int intervalMs)
        {
            return new PlasticDispatcherTimer(intervalMs);
        }

        static readonly PlasticTimerBuilder mInstance = new PlasticTimerBuilder();
    }
}
