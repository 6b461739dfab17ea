// Stand-in for the maker's AppUiFramework GUI action runner and dispatcher: run an action on the UI
// thread, now or queued.
using System;

using Avalonia.Threading;

namespace AppUiFramework
{
    public static class GUIActionRunner
    {
        /// <summary>
        /// Runs the action on the UI thread and returns once it has finished, so the caller can
        /// read what the action set.
        /// </summary>
        public static void RunGuiAction(Action action)
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                action();
                return;
            }

            Dispatcher.UIThread.Invoke(action);
        }
    }
}

namespace AppUiFramework.Threading
{
    public static class PlasticDispatcher
    {
        /// <summary>
        /// Queues the action on the UI thread, to run after what the thread is doing now.
        /// </summary>
        public static void InvokeAsync(Action action)
        {
            Dispatcher.UIThread.Post(action);
        }
    }
}
