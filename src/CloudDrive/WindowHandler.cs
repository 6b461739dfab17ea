using System;
using System.Linq;
using System.Threading;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.Common.WebApi;

using CloudDrive.TrayApp;
using CloudDrive.TrayApp.Activity;
using CloudDrive.Welcome;

using PlasticGui.Help;
using PlasticGui.NewVersion;
using static PlasticGui.NewVersion.NewVersionUpdater;

namespace CloudDrive
{
    /// <summary>
    /// Handles the creation of the main application window and other windows such as dialogs.
    /// </summary>
    internal class WindowHandler :
        IWindowHandler,
        NewVersionNotificationLogic.IApplicationCloser
    {
        Avalonia.Controls.Window mAppWindow;
        Avalonia.Controls.Window mWelcomeWindow;
        ProgressFlyout mProgressFlyout;

        readonly IClassicDesktopStyleApplicationLifetime mApplicationLifetime;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly PlasticWebRestApi mRestApi;

        ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        internal WindowHandler(
            PlasticWebRestApi restApi,
            GuiHelpEvents guiHelpEvents,
            IClassicDesktopStyleApplicationLifetime applicationLifetime)
        {
            mRestApi = restApi;
            mGuiHelpEvents = guiHelpEvents;
            mApplicationLifetime = applicationLifetime;
        }

        /// <summary>
        /// Launch the hidden application window.
        /// <para/>
        /// This window is "hidden" in the sense that it is not represented in the taskbar, and also its opacity is set to value 0.
        /// <para/>
        /// But the window is still tracked by the Avalonia desktop framework as the main window, and as such it must be closed when the application exits.
        /// </summary>
        /// <param name="launchAppTimer">The timer used to monitor the performance of this operation.</param>
        internal void LaunchAppWindow(TraceTimer.Span launchAppTimer)
        {
            // Registration of the closing handler and assignment as MainWindow happen before Show,
            // so a close during or right after showing is always caught by UnregisterAppWindow.
            launchAppTimer.Add(
                "Construct app window",
                () =>
                {
                    mAppWindow = CreateInvisibleWindow();

                    // Setup event handling so we'll know when the window is closed
                    EventExceptionsCatcher.SetClosingEvent(
                        mAppWindow,
                        UnregisterAppWindow,
                        mEventsTranslator);

                    mApplicationLifetime.MainWindow = mAppWindow;
                });

            // Once the hidden window is set-up to manage exit events, we can display it.
            launchAppTimer.Add(
                "Show app window",
                () =>
                {
                    mAppWindow.Show();
                });
        }

        /// <summary>
        /// Launch the welcome window.
        /// </summary>
        /// <param name="launchWelcomeTimer">The timer used to monitor the performance of this operation.</param>
        /// <param name="args">The CLoud Drive startup arguments.</param>
        /// <param name="configFilePath">The location of Cloud Drive's configuration file.</param>
        /// <param name="startCloudDrive">The Cloud Drive start logic.</param>
        internal void LaunchWelcomeWindow(
            TraceTimer.Span launchWelcomeTimer,
            CloudDriveArguments args,
            string configFilePath,
            WelcomeWindow.IStartCloudDrive startCloudDrive)
        {
            // The welcome window receives this handler twice, once per interface it consumes
            // (window handler and application closer).
            launchWelcomeTimer.Add(
                "Launch welcome window",
                () =>
                {
                    mWelcomeWindow = new WelcomeWindow(
                        args,
                        mRestApi,
                        Codice.Client.Common.CmConnection.Get(),
                        configFilePath,
                        this,
                        this,
                        startCloudDrive,
                        mGuiHelpEvents);

                    // Setup events handling so we'll know when the window is closed
                    EventExceptionsCatcher.SetClosingEvent(
                        mWelcomeWindow,
                        UnregisterWelcomeWindow,
                        mEventsTranslator);
                });

            // Once the welcome window is set-up to manage exit events, we can display it.
            launchWelcomeTimer.Add(
                "Show welcome window",
                () =>
                {
                    mWelcomeWindow.Show();
                });
        }

        bool IWindowHandler.IsProgressFlyoutOpened() { return IsProgressFlyoutOpened(); }

        Window IWindowHandler.GetApplicationWindow() { return mAppWindow; }

        ProgressFlyout IWindowHandler.GetProgressFlyout() { return mProgressFlyout; }

        void IWindowHandler.ShowProgressFlyout(
            Window appWindow,
            DownloadNewVersionBar downloadNewVersionBar,
            ProgressFlyout.IAppTrayIcon appTrayIcon,
            SyncStatus syncStatus,
            CancellationToken cancelToken)
        {
            // If a progress flyout is already opened, there's nothing to do
            if (IsProgressFlyoutOpened())
            {
                return;
            }

            mProgressFlyout = new ProgressFlyout(
                appWindow,
                downloadNewVersionBar,
                appTrayIcon,
                syncStatus,
                cancelToken);

            // Setup events handling so we'll know when the flyout is dismissed
            EventExceptionsCatcher.SetClosingEvent(
                mProgressFlyout,
                UnregisterProgressFlyout,
                mEventsTranslator);

            // The flyout is anchored to the app window, so that window is raised first.
            appWindow.BringToFront();

            mProgressFlyout.ShowAt(appWindow);
        }

        void IWindowHandler.LaunchNewVersionWindow(
            NewVersionNotificationLogic newVersionNotificationLogic,
            INewVersionUpdater newVersionUpdater)
        {
            PlasticAvalonia.NewVersion.NewVersionDialog.ShowAsync(
                null,
                newVersionNotificationLogic,
                newVersionUpdater,
                mAppWindow);
        }

        void IWindowHandler.LaunchAboutWindow()
        {
            PlasticAvalonia.AboutWindow.ShowAsync(
                "About Cloud Drive",
                mAppWindow);
        }

        void IWindowHandler.CloseApplication()
        {
            CloseApplication();
        }

        bool NewVersionNotificationLogic.IApplicationCloser.Close()
        {
            CloseApplication();

            // Reports whether the close fully succeeded: true only when the lifetime no longer
            // tracks any window after the main and welcome windows were closed.
            return mApplicationLifetime.Windows.Count() == 0;
        }

        /// <summary>
        /// Assumes LaunchAppWindow has already run; mAppWindow is dereferenced without a null
        /// check, unlike the welcome window, which may never have been opened or may already be
        /// closed.
        /// </summary>
        void CloseApplication()
        {
            // Close the windows open, which would cause them to be unregistered
            mApplicationLifetime.MainWindow = null;
            // Closing raises the closing event, whose handler (UnregisterAppWindow) clears
            // mAppWindow, so the field must not be used after this call.
            mAppWindow.Close();

            // The welcome window may be null if it was never launched or the user already closed
            // it.
            mWelcomeWindow?.Close();

            // Finally, close the application
            mApplicationLifetime.Shutdown();
        }

        /// <summary>
        /// Runs when the app window closes; it detaches itself first so the handler cannot fire
        /// again for a window that is no longer tracked, then drops the reference.
        /// </summary>
        void UnregisterAppWindow(object sender, EventArgs args)
        {
            EventExceptionsCatcher.UnsetClosingEvent(
                mAppWindow,
                UnregisterAppWindow,
                mEventsTranslator);

            mAppWindow = null;
        }

        void UnregisterWelcomeWindow(object sender, EventArgs args)
        {
            EventExceptionsCatcher.UnsetClosingEvent(
                mWelcomeWindow,
                UnregisterWelcomeWindow,
                mEventsTranslator);

            mWelcomeWindow = null;
        }

        void UnregisterProgressFlyout(object sender, EventArgs args)
        {
            EventExceptionsCatcher.UnsetClosingEvent(
                mProgressFlyout,
                UnregisterProgressFlyout,
                mEventsTranslator);

            mProgressFlyout = null;
        }

        /// <summary>
        /// The flyout counts as open from creation until its closing handler nulls the field, so a
        /// dismissed flyout lets the next ShowProgressFlyout build a fresh one.
        /// </summary>
        bool IsProgressFlyoutOpened()
        {
            return mProgressFlyout != null;
        }

        /// <summary>
        /// The window is kept out of sight without hiding it: no decorations, no taskbar entry,
        /// transparent and fully transparent opacity, sized to its (empty) content.
        /// </summary>
        static Window CreateInvisibleWindow()
        {
            Window appWindow = new Window();

            // First and foremost, set size mode to "shrink wrap" (i.e. auto size mode)
            appWindow.SizeToContent = SizeToContent.WidthAndHeight;

            appWindow.CanResize = false;
                appWindow.SystemDecorations = SystemDecorations.None;
                appWindow.TransparencyLevelHint = new WindowTransparencyLevel[] { WindowTransparencyLevel.Transparent };
                    appWindow.Opacity = 0;
            appWindow.ShowInTaskbar = false;
            appWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            return appWindow;
        }
    }
}
