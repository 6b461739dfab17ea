// Stand-in for the maker's AppUiFramework GUI action runner: runs an action on the UI thread.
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
