// Stand-in for the maker's AppUiFramework dialog results and the foreground-window lookup.
using System;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace AppUiFramework
{
    public enum DialogResult
    {
        None,
        OK,
        Ok = OK,
        Cancel,
        Yes,
        No
    }

    public static class GetForegroundWindow
    {
        /// <summary>
        /// The active window of the application, else its main window, else null.
        /// </summary>
        public static Func<Window> BuildFunction(Application application)
        {
            return () =>
            {
                if (application?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
                    return null;

                return desktop.Windows.FirstOrDefault(w => w.IsActive) ?? desktop.MainWindow;
            };
        }
    }
}
