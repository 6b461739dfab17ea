// Stand-in for the maker's AppUiFramework delayed runner: runs an action on the UI thread once
// the requests to run it have paused for the delay.
using System;

using Avalonia.Threading;

namespace AppUiFramework
{
    public class DelayedActionRunner
    {
        public DelayedActionRunner(int delayMs, int checkIntervalMs, Action action)
        {
            mDelay = TimeSpan.FromMilliseconds(delayMs);
            mAction = action;

            mTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(checkIntervalMs) };
            mTimer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Asks for the action; each request restarts the delay.
        /// </summary>
        public void Run()
        {
            mLastRequest = DateTime.UtcNow;
            mTimer.Start();
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            if (DateTime.UtcNow - mLastRequest < mDelay)
                return;

            mTimer.Stop();
            mAction();
        }

        DateTime mLastRequest;

        readonly TimeSpan mDelay;
        readonly Action mAction;
        readonly DispatcherTimer mTimer;
    }
}
