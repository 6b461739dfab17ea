using System;
using System.Collections.Generic;
using System.Threading;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;

using Codice.Utils;

using CloudDrive.Monitoring;

namespace CloudDrive.Startup
{
    /// <summary>
    /// The application: creates and joins the program's parts. It runs with no visible window
    /// until it is told to shut down.
    /// </summary>
    class App : Application
    {
        public override void Initialize()
        {
            Styles.Add(new FluentTheme());
            // The text editor of the library's dialogs (new version) needs its own styles.
            Styles.Add(new StyleInclude(new Uri("avares://CloudDrive/"))
            {
                Source = new Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml")
            });
        }

        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;

                mConfigFilePath = UserConfigFolder.GetConfigFile(Constants.CLOUD_DRIVE_CONFIG_FILE);
                mConfig = ParseBranoMexConfig.FromFile(mConfigFilePath);

                if (!string.IsNullOrEmpty(mConfig.CloudDrivePath))
                    StartCloudDrive();
            }

            base.OnFrameworkInitializationCompleted();
        }

        /// <summary>
        /// Creates the sync state as the tray icon takes it: while syncing is paused the token is
        /// already cancelled and the finished event set, and the monitor is not started.
        /// </summary>
        void StartCloudDrive()
        {
            mOrganizations = GetOrganizations.FromWorkspacesConfig();
            mSyncStatus = new SyncStatus();
            mCancellationTokenSource = new CancellationTokenSource();
            mFinishedEvent = new ManualResetEventSlim();
            mOpenWorkspaceLinkToProcess = new OpenWorkspaceLinkToProcess();

            if (mConfig.IsSyncingPaused)
            {
                mCancellationTokenSource.Cancel();
                mFinishedEvent.Set();
                return;
            }

            MonitorCloudDrive.Start(
                mConfig.CloudDrivePath,
                mConfig.UpdateOrganizationsPeriod,
                mConfig.UpdateWorkspaceListPeriod,
                mConfig.UpdateWorkspaceContentPeriod,
                mCancellationTokenSource.Token,
                null,
                mOpenWorkspaceLinkToProcess,
                mSyncStatus,
                mFinishedEvent);
        }

        string mConfigFilePath;
        BranoMexConfig mConfig;

        List<string> mOrganizations;
        SyncStatus mSyncStatus;
        CancellationTokenSource mCancellationTokenSource;
        ManualResetEventSlim mFinishedEvent;
        OpenWorkspaceLinkToProcess mOpenWorkspaceLinkToProcess;
    }
}
