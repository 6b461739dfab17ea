/*
 * Declares, as an interface, the window operations the tray application calls, so callers need no
 * concrete window class. These operations check, get and show the progress flyout, return the
 * application window, open the new-version and about windows, and close the application.
 */
using System.Threading;
using Avalonia.Controls;
using CloudDrive.TrayApp;
using CloudDrive.TrayApp.Activity;
using PlasticGui.NewVersion;
using static PlasticGui.NewVersion.NewVersionUpdater;

namespace CloudDrive
{
    internal interface IWindowHandler
    {
        bool IsProgressFlyoutOpened();

        Window GetApplicationWindow();
        ProgressFlyout GetProgressFlyout();

        void ShowProgressFlyout(
            Window appWindow,
            DownloadNewVersionBar downloadNewVersionBar,
            ProgressFlyout.IAppTrayIcon appTrayIcon,
            SyncStatus syncStatus,
            CancellationToken cancelToken);

        void LaunchNewVersionWindow(
            NewVersionNotificationLogic newVersionNotificationLogic,
            INewVersionUpdater newVersionUpdater);

        void LaunchAboutWindow();

        void CloseApplication();
    }
}
