/*
 * Starts the drive application. OnFrameworkInitializationCompleted switches the desktop lifetime
 * to explicit shutdown and calls Start. Start opens the app window, loads the config and chooses a
 * path: the welcome wizard when there is no drive folder, a workspace created first when the
 * arguments ask for one, or the drive started at once. StartCloudDrive creates one cancellation
 * source, finished event and sync status, and shares them with the tray icon and the sync monitor.
 * The tray calls Pause, Resume and Quit with those same objects. On exit the tray icon and menu
 * are disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;

using AppUiFramework.Theme;

using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using Codice.LogWrapper;
using Codice.Utils;

using PlasticGui.Help;
using PlasticGui.NewVersion;

using CloudDrive.Monitoring;
using CloudDrive.TrayApp;
using CloudDrive.Welcome;

namespace CloudDrive.Startup
{
    /// <summary>
    /// The application: creates and joins the program's parts. Its hidden window keeps it running
    /// until it is told to shut down; with no drive folder yet the welcome wizard opens, else the
    /// drive starts: the tray icon and the sync loop.
    /// </summary>
    class App : Application, WelcomeWindow.IStartCloudDrive, AppTrayIcon.ICloudDriveOperations
    {
        public override void Initialize()
        {
            Styles.Add(new FluentTheme());
            // The text editor of the library's dialogs (new version) needs its own styles.
            Styles.Add(new StyleInclude(new Uri("avares://CloudDrive/"))
            {
                Source = new Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml")
            });
            // The activity flyout is wider than the theme lets a flyout be.
            Resources["FlyoutThemeMaxWidth"] = double.PositiveInfinity;
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Only a classic desktop lifetime starts the program. With any other lifetime, nothing
            // is started.
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // With explicit shutdown, closing windows does not end the process. It ends
                // through the window handler's CloseApplication, which Quit posts.
                desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                desktop.Exit += Desktop_Exit;
                Start(desktop);
            }

            base.OnFrameworkInitializationCompleted();
        }

        internal void Start(IClassicDesktopStyleApplicationLifetime desktop)
        {
            TraceTimer.Span startupTimer = TraceTimer.Create("App");

            // Null Args are treated as an empty argument list.
            mArgs = new CloudDriveArguments(desktop.Args ?? new string[0]);

            if (mArgs.HasSleepDebug())
                Thread.Sleep(mArgs.SleepInMilliseconds);

            mRestApi = new PlasticWebRestApi();
            mWindowHandler = new WindowHandler(mRestApi, new GuiHelpEvents(), desktop);
            mWindowHandler.LaunchAppWindow(startupTimer);

            // May be null, which Desktop_Exit allows for by disposing it with a null-conditional
            // call.
            mAppMenu = AppMenu.BuildIfNeeded(this, mWindowHandler);

            mConfigFilePath = UserConfigFolder.GetConfigFile(Constants.CLOUD_DRIVE_CONFIG_FILE);
            mConfig = ParseBranoMexConfig.FromFile(mConfigFilePath);

            // The legacy location is tried only when no drive path is configured. A path found
            // there is saved, so the next start skips this step.
            if (string.IsNullOrEmpty(mConfig.CloudDrivePath) && UpgradeFromLegacy.Try(out string legacyPath))
            {
                mConfig.CloudDrivePath = legacyPath;
                ParseBranoMexConfig.ToFile(mConfig, mConfigFilePath);
            }

            if (string.IsNullOrEmpty(mConfig.CloudDrivePath))
            {
                // With onboarding skipped and no drive folder, nothing starts. The lifetime keeps
                // the process running.
                if (!mArgs.HasToSkipOnboarding())
                    mWindowHandler.LaunchWelcomeWindow(startupTimer, mArgs, mConfigFilePath, this);
                return;
            }

            if (!mArgs.HasToCreateWorkspace())
            {
                StartCloudDrive(GetOrganizations.FromWorkspacesConfig());
                return;
            }

            try
            {
                // StartCloudDrive is passed as the callback to run after the workspace is created.
                // It is not called here on success.
                CreateWorkspaceOnStartup.CreateUnConnectedWorkspace(
                    startupTimer,
                    mArgs.WorkspaceNameToCreate,
                    mArgs.UVCSConnectionTarget,
                    () => StartCloudDrive(GetOrganizations.FromWorkspacesConfig()));
            }
            catch (CmException ex)
            {
                // The workspace is not created; the drive starts as usual.
                mLog.ErrorFormat("Cannot create the workspace {0} connected to '{1}': {2}",
                    mArgs.WorkspaceNameToCreate, mArgs.UVCSConnectionTarget, ex.KeyMessage);
                StartCloudDrive(GetOrganizations.FromWorkspacesConfig());
            }
        }

        /// <summary>
        /// Called by the welcome wizard. The drive starts with the single organization chosen
        /// there, not with the organizations in the workspaces config.
        /// </summary>
        void WelcomeWindow.IStartCloudDrive.WithInfo(
            CloudDriveArguments args,
            PlasticWebRestApi restApi,
            string organization,
            string configFilePath,
            string cloudDrivePath,
            IWindowHandler windowHandler,
            NewVersionNotificationLogic.IApplicationCloser applicationCloser)
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(cloudDrivePath);

            // mConfig is updated as well as the file, because StartCloudDrive reads the drive path
            // from mConfig.
            mConfig.CloudDrivePath = cloudDrivePath;
            ParseBranoMexConfig.ToFile(mConfig, configFilePath);

            StartCloudDrive(new List<string> { organization });
        }

        void AppTrayIcon.ICloudDriveOperations.Pause(
            string configFilePath, CancellationTokenSource cancelTokenSource)
        {
            // Cancelling stops the running monitor. The paused flag is saved so the next start
            // comes up paused.
            cancelTokenSource.Cancel();
            SaveIsSyncingPaused(configFilePath, true);
        }

        void AppTrayIcon.ICloudDriveOperations.Resume(
            string configFilePath,
            string cloudDrivePath,
            TimeSpan updateOrganizationsPeriod,
            TimeSpan updateWorkspaceListPeriod,
            TimeSpan updateWorkspaceContentPeriod,
            CancellationToken cancelToken,
            MonitorCloudDrive.IAppTrayIcon appTrayIcon,
            SyncStatus syncStatus,
            ManualResetEventSlim finishedEvent)
        {
            SaveIsSyncingPaused(configFilePath, false);

            // Starts the monitor on the same link processor that StartCloudDrive created, so
            // workspace links still queued there are handled.
            MonitorCloudDrive.Start(
                cloudDrivePath,
                updateOrganizationsPeriod,
                updateWorkspaceListPeriod,
                updateWorkspaceContentPeriod,
                cancelToken,
                appTrayIcon,
                mOpenWorkspaceLinkToProcess,
                syncStatus,
                finishedEvent);
        }

        /// <summary>
        /// The sync loop is waited for on a background thread, so the UI keeps running meanwhile.
        /// </summary>
        void AppTrayIcon.ICloudDriveOperations.Quit(
            ManualResetEventSlim driveFinishedEvent,
            CancellationTokenSource cancelTokenSource,
            IWindowHandler windowHandler)
        {
            cancelTokenSource.Cancel();

            // The wait runs on a pool thread, and the close is posted back to the UI thread. If
            // syncing started paused, StartCloudDrive already set the event, so the close follows
            // at once.
            Task.Run(driveFinishedEvent.Wait).ContinueWith(
                task => Dispatcher.UIThread.Post(windowHandler.CloseApplication));
        }

        /// <summary>
        /// Creates the sync state as the tray icon takes it: while syncing is paused the token is
        /// already cancelled and the finished event set, and the monitor is not started. A drive
        /// link given on the command line is opened once the drive runs.
        /// </summary>
        void StartCloudDrive(List<string> organizations)
        {
            SyncStatus syncStatus = new SyncStatus();
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            ManualResetEventSlim finishedEvent = new ManualResetEventSlim();
            mOpenWorkspaceLinkToProcess = new OpenWorkspaceLinkToProcess();

            // A cancelled token and a set event make a paused drive look like a sync loop that has
            // already stopped, to Quit and to the tray icon.
            if (mConfig.IsSyncingPaused)
            {
                cancellationTokenSource.Cancel();
                finishedEvent.Set();
            }

            // The window handler fills two parameters, and this App is passed as the operations
            // the tray icon calls back.
            mTrayIcon = new AppTrayIcon(
                this,
                mRestApi,
                organizations,
                mConfigFilePath,
                mConfig.CloudDrivePath,
                mConfig.IsSyncingPaused,
                mConfig.UpdateOrganizationsPeriod,
                mConfig.UpdateWorkspaceListPeriod,
                mConfig.UpdateWorkspaceContentPeriod,
                cancellationTokenSource,
                mWindowHandler,
                mWindowHandler,
                this,
                syncStatus,
                finishedEvent);

            if (!mConfig.IsSyncingPaused)
            {
                MonitorCloudDrive.Start(
                    mConfig.CloudDrivePath,
                    mConfig.UpdateOrganizationsPeriod,
                    mConfig.UpdateWorkspaceListPeriod,
                    mConfig.UpdateWorkspaceContentPeriod,
                    cancellationTokenSource.Token,
                    mTrayIcon,
                    mOpenWorkspaceLinkToProcess,
                    syncStatus,
                    finishedEvent);
            }

            // The paused state is read from the token, which is already cancelled when syncing
            // starts paused.
            if (mArgs.HasToOpenCloudDriveLink())
                OpenCloudDriveLink(mArgs.OpenCloudDriveLink, cancellationTokenSource.IsCancellationRequested);
        }

        void OpenCloudDriveLink(string link, bool isSyncingPaused)
        {
            CloudDriveLink.Workspace workspace = CloudDriveLink.GetWorkspace(link);

            // A link that names no workspace only opens the drive folder.
            if (workspace == null)
            {
                OpenCloudDriveFolder.FromOpenDriveLink(mConfig.CloudDrivePath);
                return;
            }

            // ResumeSyncing is passed so that opening a workspace link while paused can turn
            // syncing back on.
            OpenCloudDriveFolder.FromOpenWorkspaceLink(
                mConfig.CloudDrivePath,
                isSyncingPaused,
                workspace,
                mOpenWorkspaceLinkToProcess,
                mTrayIcon.ResumeSyncing);
        }

        void Desktop_Exit(object sender, ControlledApplicationLifetimeExitEventArgs e)
        {
            // Both members can be null here: the tray icon exists only once the drive has started.
            mTrayIcon?.Dispose();
            mAppMenu?.Dispose();
        }

        static void SaveIsSyncingPaused(string configFilePath, bool isSyncingPaused)
        {
            // The file is read again and only the paused flag is changed, so its other settings
            // are written back as they are.
            BranoMexConfig config = ParseBranoMexConfig.FromFile(configFilePath);
            config.IsSyncingPaused = isSyncingPaused;
            ParseBranoMexConfig.ToFile(config, configFilePath);
        }

        CloudDriveArguments mArgs;
        PlasticWebRestApi mRestApi;
        WindowHandler mWindowHandler;
        AppMenu mAppMenu;

        string mConfigFilePath;
        BranoMexConfig mConfig;

        AppTrayIcon mTrayIcon;
        OpenWorkspaceLinkToProcess mOpenWorkspaceLinkToProcess;

        static readonly ILog mLog = LogManager.GetLogger("App");
    }
}
