// Stand-in for the maker's Codice.Client.Common.Threading waiters: work on a background thread
// with its end handed back on the UI thread, and a timer that ticks on the UI thread.
using System;
using System.Threading.Tasks;

using Avalonia.Threading;

namespace Codice.Client.Common.Threading
{
    public interface IThreadWaiter
    {
        Exception Exception { get; }

        void Execute(Action work, Action afterWork);

        /// <summary>
        /// As Execute, and while the work runs the progress action is run on the UI thread now
        /// and then.
        /// </summary>
        void Execute(Action work, Action afterWork, Action updateProgress);
    }

    public interface IPlasticTimer
    {
        void Start();
        void Stop();
    }

    public static class ThreadWaiter
    {
        public static IThreadWaiter GetWaiter()
        {
            return new BackgroundWaiter();
        }

        /// <summary>
        /// The stand-in's waiters don't block input, so a modal waiter is a plain one.
        /// </summary>
        public static IThreadWaiter GetModalWaiter()
        {
            return new BackgroundWaiter();
        }

        public static IPlasticTimer GetTimer(int intervalMs, Action tick)
        {
            return new UiTimer(intervalMs, tick);
        }

        /// <summary>
        /// Runs the work on the thread pool, keeps its exception, and posts the after-work action
        /// to the UI thread.
        /// </summary>
        class BackgroundWaiter : IThreadWaiter
        {
            public Exception Exception { get { return mException; } }

            public void Execute(Action work, Action afterWork)
            {
                Task.Run(() =>
                {
                    try
                    {
                        work();
                    }
                    catch (Exception ex)
                    {
                        mException = ex;
                    }

                    Dispatcher.UIThread.Post(afterWork);
                });
            }

            public void Execute(Action work, Action afterWork, Action updateProgress)
            {
                IPlasticTimer timer = new UiTimer(PROGRESS_INTERVAL_MS, updateProgress);
                timer.Start();

                Execute(work, () =>
                {
                    timer.Stop();
                    afterWork();
                });
            }

            volatile Exception mException;

            const int PROGRESS_INTERVAL_MS = 100;
        }

        class UiTimer : IPlasticTimer
        {
            internal UiTimer(int intervalMs, Action tick)
            {
                mTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(intervalMs) };
                mTimer.Tick += (s, e) => tick();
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
    }
}
