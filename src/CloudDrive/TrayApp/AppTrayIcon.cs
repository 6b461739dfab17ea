/*
 * Builds and owns the system tray icon and its native menu, and routes menu clicks to opening the
 * drive folder, opening the web dashboard, showing sync issues and the activity flyout, pausing or
 * resuming sync, version updates and quitting. The constructor builds the menu first, then wires
 * the new-version updater to the notification logic, which calls back through IPushNotification to
 * swap the update-related menu slot and redraw the icon. Pause state lives in a cancellation token
 * source that is shared with the sync operations along with a finished event; a cancelled token
 * means paused, and both objects are replaced on every resume. Monitoring code keeps the menu and
 * tooltip current through UpdateOrganizations and UpdateState, and Dispose unhooks each click
 * handler before releasing the events, the bar and the updater.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Avalonia;
using Avalonia.Controls;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.WebApi;
using Codice.Utils;

using PlasticGui;
using PlasticGui.EventTracking;
using PlasticGui.NewVersion;
using static PlasticGui.UnityUrl;
using PlasticGui.WorkspaceWindow;

using CloudDrive.Monitoring;
using static CloudDrive.TrayApp.Activity.ProgressFlyout;

using CloudDrive.TrayApp.SyncIssues;
using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

namespace CloudDrive.TrayApp
{
    /// <summary>
    /// Serves three callback roles at once: monitoring pushes organization and state changes, the
    /// flyout and dialogs ask for sync issues, and the version logic drives the update menu slot.
    /// </summary>
    internal class AppTrayIcon :
        MonitorCloudDrive.IAppTrayIcon,
        IAppTrayIcon,
        NewVersionNotificationLogic.IPushNotification
    {
        internal AppTrayIcon(
            Application application,
            IPlasticWebRestApi restApi,
            List<string> organizations,
            string configFilePath,
            string cloudDrivePath,
            bool isSyncingPaused,
            TimeSpan updateOrganizationsPeriod,
            TimeSpan updateWorkspaceListPeriod,
            TimeSpan updateWorkspaceContentPeriod,
            CancellationTokenSource cancellationTokenSource,
            IWindowHandler windowHandler,
            NewVersionNotificationLogic.IApplicationCloser applicationCloser,
            ICloudDriveOperations cloudDriveOperations,
            SyncStatus syncStatus,
            ManualResetEventSlim finishedEvent)
        {
            // Read once and reused to build the fully qualified server name each time an
            // organization is opened in the browser.
            mDefaultCloudAlias = restApi.GetDefaultCloudAlias();
            mOrganizations = organizations;
            mConfigFilePath = configFilePath;
            mCloudDrivePath = cloudDrivePath;
            mUpdateOrganizationsPeriod = updateOrganizationsPeriod;
            mUpdateWorkspaceListPeriod = updateWorkspaceListPeriod;
            mUpdateWorkspaceContentPeriod = updateWorkspaceContentPeriod;
            mCancellationTokenSource = cancellationTokenSource;
            mWindowHandler = windowHandler;
            mCloudDriveOperations = cloudDriveOperations;
            mSyncStatus = syncStatus;
            mFinishedEvent = finishedEvent;

            // Must run before anything touches mTrayIcon or the menu items; the icon starts out
            // with no upgrade marked.
            BuildComponents(application, organizations, mSyncStatus.IsOperationRunning(), isSyncingPaused);

            mNewVersionUpdater = new NewVersionUpdater(restApi, PlasticTimerBuilder.Get());

            // When auto-upgrade is unsupported the bar stays null; that null is passed to the
            // notification logic and the flyout, and Dispose checks for it.
            if (NewVersionNotificationLogic.IsAutoUpgradeSupported())
            {
                mDownloadNewVersionBar = new DownloadNewVersionBar();
            }

            mNewVersionNotificationLogic = new NewVersionNotificationLogic(
                this,
                mDownloadNewVersionBar,
                applicationCloser,
                mNewVersionUpdater);

            // Started only after the menu and the notification logic exist, so anything it
            // triggers finds them in place.
            mNewVersionUpdater.Start();
        }

        internal void Dispose()
        {
            // Each handler is removed through the same translator it was registered with in
            // BuildMenu.
            EventExceptionsCatcher.UnsetClickEvent(mOpenFolderMenuItem, OpenFolderMenuItem_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mViewSyncIssuesMenuItem, ViewSyncIssuesMenuItem_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mShowActivityMenuItem, ShowActivityMenuItem_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mPauseSyncingMenuItem, PauseSyncingMenuItem_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mUpdateVersionMenuItem, UpdateVersion_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mInstallVersionMenuItem, InstallVersion_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mCheckForUpdatesMenuItem, CheckForUpdates_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mAboutMenuItem, AboutMenuItem_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mQuitMenuItem, QuitMenuItem_Click, mEventsTranslator);

            // Covers the organization item and, when it has a submenu, each of its children.
            DisposeOpenUnityCloudMenu(mOpenUnityCloudMenuItem);

            if (mDownloadNewVersionBar != null)
                mDownloadNewVersionBar.Dispose();
            // These are the current objects, which after a resume are the ones ResumeSyncing
            // created rather than those passed to the constructor.
            mFinishedEvent.Dispose();
            mCancellationTokenSource.Dispose();
            mNewVersionNotificationLogic.Dispose();
            mNewVersionUpdater.Dispose();
        }

        internal void ResumeSyncing()
        {
            // Wait(0) checks without blocking whether the previous run has signaled completion; if
            // it has not, the method reports an error and returns with syncing still paused and
            // nothing changed.
            if (!mFinishedEvent.Wait(0))
            {
                GuiMessage.ShowError(
                    $"There is an operation in progress, the syncing will be paused when the operation is completed." +
                    $" If you want to resume it, retry it again when it is finished.");
                return;
            }

            // An open flyout holds the old cancellation token, so it is hidden now and reopened at
            // the end with the new token.
            bool isProgressFlyoutOpened = mWindowHandler.IsProgressFlyoutOpened();
            if (isProgressFlyoutOpened)
            {
                HideProgressFlyout(mWindowHandler);
            }

            // Disposed only once the previous run has signaled the finished event.
            mFinishedEvent.Dispose();
            mCancellationTokenSource.Dispose();

            // A cancelled token source cannot be reset, so fresh objects are made; the uncancelled
            // new token is what later marks syncing as running for the menu click and the version
            // callbacks.
            mFinishedEvent = new ManualResetEventSlim();
            mCancellationTokenSource = new CancellationTokenSource();

            mCloudDriveOperations.Resume(
                mConfigFilePath,
                mCloudDrivePath,
                mUpdateOrganizationsPeriod,
                mUpdateWorkspaceListPeriod,
                mUpdateWorkspaceContentPeriod,
                mCancellationTokenSource.Token,
                this,
                mSyncStatus,
                mFinishedEvent);

            mPauseSyncingMenuItem.Header = PAUSE_SYNC_MENU_ITEM_HEADER;
            // The paused flag is passed as false because syncing has just been restarted; the
            // upgrade mark is read back from the menu.
            UpdateTrayIconState(
                mTrayIcon,
                mSyncStatus.IsOperationRunning(),
                IsUpgradeAvailable(mTrayIcon.Menu.Items),
                false);

            // The flyout is reopened only if it was open before the resume.
            if (!isProgressFlyoutOpened)
            {
                return;
            }

            ShowProgressFlyout(
                    mWindowHandler,
                    mDownloadNewVersionBar,
                    this,
                    mSyncStatus,
                    mCancellationTokenSource.Token);
        }

        void MonitorCloudDrive.IAppTrayIcon.UpdateOrganizations(List<string> organizations)
        {
            // SequenceEqual compares in order, so the same names in a different order still
            // rebuild the menu item.
            if (mOrganizations.SequenceEqual(organizations))
            {
                return;
            }

            mOrganizations = organizations;

            // Old handlers are unhooked before the item is dropped so the discarded items keep no
            // link to this object.
            DisposeOpenUnityCloudMenu(mOpenUnityCloudMenuItem);

            NativeMenuItem newOpenUnityCloudMenuItem = BuildOpenUnityCloudMenuItem(mOrganizations);

            // The new item takes the old one's index, keeping the menu order from BuildMenu.
            ReplaceMenuItem(
                mTrayIcon.Menu,
                mOpenUnityCloudMenuItem,
                newOpenUnityCloudMenuItem);

            mOpenUnityCloudMenuItem = newOpenUnityCloudMenuItem;
        }

        void MonitorCloudDrive.IAppTrayIcon.PauseSyncing()
        {
            PauseSyncing();
        }

        void IAppTrayIcon.UpdateState(bool isOperationRunning, bool isSyncingPaused)
        {
            UpdateTrayIconState(
                mTrayIcon,
                isOperationRunning,
                IsUpgradeAvailable(mTrayIcon.Menu.Items),
                isSyncingPaused);
        }

        void IAppTrayIcon.ViewSyncIssues()
        {
            // The flag is true only when there are two or more organizations.
            ViewSyncIssues(mWindowHandler, mSyncStatus, mOrganizations.Count > 1);
        }

        void NewVersionNotificationLogic.IPushNotification.ShowForUpdate()
        {
            // Whichever of the install or check-for-updates items currently fills the version slot
            // is replaced by the update item; if neither is present the menu is left unchanged.
            ReplaceMenuItem(
                mTrayIcon.Menu,
                mInstallVersionMenuItem,
                mCheckForUpdatesMenuItem,
                mUpdateVersionMenuItem);

            // Paused state is read from the token: a cancelled token means syncing is paused.
            UpdateTrayIconState(
                mTrayIcon,
                mSyncStatus.IsOperationRunning(),
                true,
                mCancellationTokenSource.Token.IsCancellationRequested);
        }

        void NewVersionNotificationLogic.IPushNotification.ShowForInstall(Action installNewVersionAction)
        {
            // Stored for InstallVersion_Click; the install item reaches the menu only through this
            // callback, so the action is set before it can be clicked.
            mInstallNewVersion = installNewVersionAction;

            ReplaceMenuItem(
                mTrayIcon.Menu,
                mUpdateVersionMenuItem,
                mCheckForUpdatesMenuItem,
                mInstallVersionMenuItem);

            UpdateTrayIconState(
                mTrayIcon,
                mSyncStatus.IsOperationRunning(),
                true,
                mCancellationTokenSource.Token.IsCancellationRequested);
        }

        void NewVersionNotificationLogic.IPushNotification.Hide()
        {
            // Restores the check-for-updates item in whichever slot the update or install item
            // holds, and the icon drops its upgrade mark.
            ReplaceMenuItem(
                mTrayIcon.Menu,
                mUpdateVersionMenuItem,
                mInstallVersionMenuItem,
                mCheckForUpdatesMenuItem);

            UpdateTrayIconState(
                mTrayIcon,
                mSyncStatus.IsOperationRunning(),
                false,
                mCancellationTokenSource.Token.IsCancellationRequested);
        }

        void NewVersionNotificationLogic.IPushNotification.NotifyDownloadNewVersionStarted()
        {
            // Opens the same flyout as the activity menu item, so the download bar can show
            // progress.
            ShowProgressFlyout(
                mWindowHandler,
                mDownloadNewVersionBar,
                this,
                mSyncStatus,
                mCancellationTokenSource.Token);
        }

        void OpenFolderMenuItem_Click(object sender, EventArgs args)
        {
            OpenCloudDriveFolder.FromAppTrayIcon(mCloudDrivePath);
        }

        void OpenUnityCloud_Click(object sender, EventArgs e)
        {
            // With one organization the item is a plain entry labeled with the fixed text, so the
            // name comes from the list; with several, the clicked submenu item's header is the
            // name. Example: for ["a", "b"], clicking the "b" entry opens "b".
            string organization = (mOrganizations.Count == 1)
                ? mOrganizations[0] : ((NativeMenuItem)sender).Header;

            // The qualified name is used only to build the organization info for the tracking
            // event.
            string cloudServerName = CloudServer.BuildFullyQualifiedName(
                organization,
                mDefaultCloudAlias);

            TrackFeatureUseEvent.For(
                GetCloudOrganization.FromOrganizationInfo(
                    organization,
                    cloudServerName,
                    true),
                "open unity cloud");

            // The browser opens the dashboard's workspace page for the chosen organization.
            OpenBrowser.TryOpen(
                UnityDashboard.CloudDrive.GetWorkspaces(organization));
        }

        void ViewSyncIssuesMenuItem_Click(object sender, EventArgs args)
        {
            ViewSyncIssues(mWindowHandler, mSyncStatus, mOrganizations.Count > 1);
        }

        void ShowActivityMenuItem_Click(object sender, EventArgs args)
        {
            ShowProgressFlyout(
                mWindowHandler,
                mDownloadNewVersionBar,
                this,
                mSyncStatus,
                mCancellationTokenSource.Token);
        }

        void PauseSyncingMenuItem_Click(object sender, EventArgs e)
        {
            // The token doubles as the pause flag: cancelled means paused, so the click resumes;
            // otherwise it pauses.
            if (mCancellationTokenSource.Token.IsCancellationRequested)
            {
                ResumeSyncing();
                return;
            }

            PauseSyncing();
        }

        void UpdateVersion_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "update version click");

            // Also the target of CheckForUpdates_Click; the two differ only in the tracking event
            // label.
            mWindowHandler.LaunchNewVersionWindow(
                mNewVersionNotificationLogic,
                mNewVersionUpdater);
        }

        void InstallVersion_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "install new version click");

            // Runs the action stored by ShowForInstall.
            mInstallNewVersion();
        }

        void CheckForUpdates_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "check for updates click");

            mWindowHandler.LaunchNewVersionWindow(
                mNewVersionNotificationLogic,
                mNewVersionUpdater);
        }

        void AboutMenuItem_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "about");

            mWindowHandler.LaunchAboutWindow();
        }

        void QuitMenuItem_Click(object sender, EventArgs e)
        {
            // Passes the current finished event and token source, which may have been replaced by
            // a resume since construction.
            mCloudDriveOperations.Quit(
                mFinishedEvent,
                mCancellationTokenSource,
                mWindowHandler);
        }

        void DisposeOpenUnityCloudMenu(NativeMenuItem openUnityCloudMenuItem)
        {
            // With several organizations the parent item never had a handler registered, yet it is
            // still unset here before the submenu children.
            EventExceptionsCatcher.UnsetClickEvent(openUnityCloudMenuItem, OpenUnityCloud_Click, mEventsTranslator);

            if (openUnityCloudMenuItem.Menu == null)
            {
                return;
            }

            foreach (NativeMenuItemBase menuItem in openUnityCloudMenuItem.Menu.Items)
            {
                // The submenu is filled only by BuildOpenUnityCloudMenuItem with NativeMenuItem
                // entries and no separators, so the cast holds.
                EventExceptionsCatcher.UnsetClickEvent((NativeMenuItem)menuItem, OpenUnityCloud_Click, mEventsTranslator);
            }
        }

        void PauseSyncing()
        {
            // The current token source is handed over, and the next click on this item reads its
            // cancellation to decide whether to resume.
            mCloudDriveOperations.Pause(mConfigFilePath, mCancellationTokenSource);

            mPauseSyncingMenuItem.Header = RESUME_SYNC_MENU_ITEM_HEADER;
            // Paused is passed as true; while an operation is still running the tooltip reads
            // "Pausing..." instead of "Syncing paused".
            UpdateTrayIconState(
                mTrayIcon,
                mSyncStatus.IsOperationRunning(),
                IsUpgradeAvailable(mTrayIcon.Menu.Items),
                true);
        }

        bool IsUpgradeAvailable(IList<NativeMenuItemBase> menuItems)
        {
            // The menu itself is the only record of upgrade state: an upgrade counts as available
            // while the update or install item sits in the top-level menu.
            return menuItems.Contains(mUpdateVersionMenuItem) || menuItems.Contains(mInstallVersionMenuItem);
        }

        static void ReplaceMenuItem(NativeMenu menu, NativeMenuItem oldItem, NativeMenuItem newItem)
        {
            // Assumes oldItem is in the menu; the replacement keeps the same position.
            var index = menu.Items.IndexOf(oldItem);
            menu.Items[index] = newItem;
        }

        static void ReplaceMenuItem(
            NativeMenu menu,
            NativeMenuItem oldItem1,
            NativeMenuItem oldItem2,
            NativeMenuItem newItem)
        {
            // Looks for the first old item, then the second. Example: in the menu from BuildMenu,
            // check-for-updates sits at index 7, so the first ShowForUpdate writes the update item
            // at index 7.
            var index = menu.Items.IndexOf(oldItem1);

            if (index == -1)
            {
                index = menu.Items.IndexOf(oldItem2);
            }

            // If neither old item is present the menu is left as is, so repeated calls for the
            // same state do nothing.
            if (index == -1)
            {
                return;
            }

            menu.Items[index] = newItem;
        }

        static void ShowProgressFlyout(
            IWindowHandler windowHandler,
            DownloadNewVersionBar downloadNewVersionBar,
            IAppTrayIcon appTrayIcon,
            SyncStatus syncStatus,
            CancellationToken cancelToken)
        {
            // The "show activity" event is recorded on every path here, including the
            // download-started callback and the reopen after a resume.
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "show activity");

            windowHandler.ShowProgressFlyout(
                windowHandler.GetApplicationWindow(),
                downloadNewVersionBar,
                appTrayIcon,
                syncStatus,
                cancelToken);
        }

        static void HideProgressFlyout(IWindowHandler windowHandler)
        {
            // Only hides the flyout; ResumeSyncing reopens it later with a new token.
            windowHandler.GetProgressFlyout().Hide();
        }

        static void UpdateTrayIconState(
            TrayIcon trayIcon,
            bool isOperationRunning,
            bool isUpgradeAvailable,
            bool isSyncingPaused)
        {
            // The icon image depends on whether an upgrade is marked and whether syncing is
            // active, the reverse of the paused flag.
            trayIcon.Icon = PlasticImages.GetCloudDriveTrayWindowIcon(isUpgradeAvailable, !isSyncingPaused);
            trayIcon.ToolTipText = GetToolTipText(
                GetAboutDialogData.PlasticSCMVersion(), isOperationRunning, isSyncingPaused);
        }

        static void ViewSyncIssues(
            IWindowHandler windowHandler,
            SyncStatus syncStatus,
            bool hasMultipleOrganizations)
        {
            // Recorded with the default organization, not the ones the issues belong to.
            TrackFeatureUseEvent.For(GetEventCloudOrganization.Default(),
                "view sync issues");

            // Issues are read from SyncStatus at the moment the dialog opens.
            SyncIssuesDialog.ShowAsync(
                windowHandler.GetApplicationWindow(),
                syncStatus.GetWorkspaceSyncIssues(),
                hasMultipleOrganizations);
        }

        static string GetToolTipText(string version, bool isOperationRunning, bool isSyncingPaused)
        {
            // Example: for version "1.2", not paused, the result is CLOUD_DRIVE_TITLE + " 1.2";
            // when paused with an operation still running, a new line and "Pausing..." are added.
            string result = CLOUD_DRIVE_TITLE + " " + version;

            if (!isSyncingPaused)
            {
                return result;
            }

            result += Environment.NewLine;

            if (!isOperationRunning)
            {
                return result + "Syncing paused";
            }

            return result + "Pausing...";
        }

        void BuildComponents(Application application, List<string> organizations, bool isOperationRunning, bool isSyncingPaused)
        {
            mTrayIcon = new TrayIcon();

            // Builds the menu before the icon state is set, since that state is drawn onto this
            // tray icon.
            mTrayIcon.Menu = BuildMenu(organizations, isSyncingPaused);

            // The icon starts with no upgrade mark; the version callbacks add it later.
            UpdateTrayIconState(mTrayIcon, isOperationRunning, false, isSyncingPaused);

            // Registers the tray icon with the application; the collection passed holds only this
            // icon.
            TrayIcon.SetIcons(application, new TrayIcons { mTrayIcon });
        }

        NativeMenu BuildMenu(List<string> organizations, bool isSyncingPaused)
        {
            // The update and install items are built and hooked here but left out of the menu;
            // they enter later in place of check-for-updates via ReplaceMenuItem.
            var menu = new NativeMenu();

            mOpenFolderMenuItem = new NativeMenuItem("Open Drive folder");
            EventExceptionsCatcher.SetClickEvent(mOpenFolderMenuItem, OpenFolderMenuItem_Click, mEventsTranslator);

            mOpenUnityCloudMenuItem = BuildOpenUnityCloudMenuItem(organizations);

            mViewSyncIssuesMenuItem = new NativeMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.Notifications));
            EventExceptionsCatcher.SetClickEvent(mViewSyncIssuesMenuItem, ViewSyncIssuesMenuItem_Click, mEventsTranslator);

            mShowActivityMenuItem = new NativeMenuItem("Show activity");
            EventExceptionsCatcher.SetClickEvent(mShowActivityMenuItem, ShowActivityMenuItem_Click, mEventsTranslator);

            // The initial header follows the paused state passed in, the same way the later pause
            // and resume steps set it.
            mPauseSyncingMenuItem = new NativeMenuItem(
                isSyncingPaused ? RESUME_SYNC_MENU_ITEM_HEADER : PAUSE_SYNC_MENU_ITEM_HEADER);
            EventExceptionsCatcher.SetClickEvent(mPauseSyncingMenuItem, PauseSyncingMenuItem_Click, mEventsTranslator);

            mUpdateVersionMenuItem = new NativeMenuItem("Update BranoMex");
            EventExceptionsCatcher.SetClickEvent(mUpdateVersionMenuItem, UpdateVersion_Click, mEventsTranslator);

            mInstallVersionMenuItem = new NativeMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.InstallNewVersion));
            EventExceptionsCatcher.SetClickEvent(mInstallVersionMenuItem, InstallVersion_Click, mEventsTranslator);

            mCheckForUpdatesMenuItem = new NativeMenuItem(PlasticLocalization.GetString(PlasticLocalization.Name.CheckForUpdates));
            EventExceptionsCatcher.SetClickEvent(mCheckForUpdatesMenuItem, CheckForUpdates_Click, mEventsTranslator);

            mAboutMenuItem = new NativeMenuItem("About BranoMex");
            EventExceptionsCatcher.SetClickEvent(mAboutMenuItem, AboutMenuItem_Click, mEventsTranslator);

            mQuitMenuItem = new NativeMenuItem("Quit BranoMex");
            EventExceptionsCatcher.SetClickEvent(mQuitMenuItem, QuitMenuItem_Click, mEventsTranslator);

            menu.Items.Add(mOpenFolderMenuItem);
            menu.Items.Add(mOpenUnityCloudMenuItem);
            menu.Items.Add(new NativeMenuItemSeparator());

            menu.Items.Add(mViewSyncIssuesMenuItem);
            menu.Items.Add(mShowActivityMenuItem);
            menu.Items.Add(mPauseSyncingMenuItem);
            menu.Items.Add(new NativeMenuItemSeparator());

            // This index is the version slot that the three IPushNotification callbacks rewrite.
            menu.Items.Add(mCheckForUpdatesMenuItem);
            menu.Items.Add(mAboutMenuItem);
            menu.Items.Add(new NativeMenuItemSeparator());

            menu.Items.Add(mQuitMenuItem);

            return menu;
        }

        NativeMenuItem BuildOpenUnityCloudMenuItem(List<string> organizations)
        {
            // One organization gives a directly clickable item; any other count, zero included,
            // gives a submenu with one entry per organization and no handler on the parent.
            NativeMenuItem result = new NativeMenuItem(OPEN_UNITY_CLOUD);

            if (organizations.Count == 1)
            {
                EventExceptionsCatcher.SetClickEvent(result, OpenUnityCloud_Click, mEventsTranslator);
                return result;
            }

            // With an empty list the submenu is attached with no entries.
            NativeMenu organizationsSubMenu = new NativeMenu();

            foreach (string organization in organizations)
            {
                NativeMenuItem unityCloudMenuItem = new NativeMenuItem(organization);
                EventExceptionsCatcher.SetClickEvent(unityCloudMenuItem, OpenUnityCloud_Click, mEventsTranslator);
                organizationsSubMenu.Items.Add(unityCloudMenuItem);
            }

            result.Menu = organizationsSubMenu;
            return result;
        }

        /// <summary>
        /// Sync operations the tray delegates to: pause cancels through the given source, resume
        /// starts a run on a fresh token and finished event, and quit receives the objects that are
        /// current at that moment.
        /// </summary>
        internal interface ICloudDriveOperations
        {
            internal void Pause(string configFilePath, CancellationTokenSource cancelTokenSource);
            internal void Resume(
                string configFilePath,
                string cloudDrivePath,
                TimeSpan updateOrganizationsPeriod,
                TimeSpan updateWorkspaceListPeriod,
                TimeSpan updateWorkspaceContentPeriod,
                CancellationToken cancelToken,
                MonitorCloudDrive.IAppTrayIcon appTrayIcon,
                SyncStatus syncStatus,
                ManualResetEventSlim finishedEvent);
            internal void Quit(
                ManualResetEventSlim driveFinishedEvent,
                CancellationTokenSource cancelTokenSource,
                IWindowHandler windowHandler);
        }

        TrayIcon mTrayIcon;

        NativeMenuItem mOpenFolderMenuItem;
        NativeMenuItem mOpenUnityCloudMenuItem;
        NativeMenuItem mViewSyncIssuesMenuItem;
        NativeMenuItem mShowActivityMenuItem;
        NativeMenuItem mPauseSyncingMenuItem;
        NativeMenuItem mUpdateVersionMenuItem;
        NativeMenuItem mInstallVersionMenuItem;
        NativeMenuItem mCheckForUpdatesMenuItem;
        NativeMenuItem mAboutMenuItem;
        NativeMenuItem mQuitMenuItem;

        /// <summary>
        /// Replaced wholesale by UpdateOrganizations; its count decides between a plain item and a
        /// submenu, and the multiple-organizations flag for the sync issues dialog.
        /// </summary>
        List<string> mOrganizations;

        DownloadNewVersionBar mDownloadNewVersionBar;
        /// <summary>
        /// Stays null until ShowForInstall supplies it.
        /// </summary>
        Action mInstallNewVersion;

        /// <summary>
        /// One translator shared by every set and unset call so handlers can be removed through the
        /// same object that added them.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        const string OPEN_UNITY_CLOUD = "Open Unity Cloud";
        const string PAUSE_SYNC_MENU_ITEM_HEADER = "Pause syncing";
        const string RESUME_SYNC_MENU_ITEM_HEADER = "Resume syncing";
        const string CLOUD_DRIVE_TITLE = "BranoMex";

        readonly string mDefaultCloudAlias;
        readonly string mConfigFilePath;
        readonly string mCloudDrivePath;

        readonly TimeSpan mUpdateOrganizationsPeriod;
        readonly TimeSpan mUpdateWorkspaceListPeriod;
        readonly TimeSpan mUpdateWorkspaceContentPeriod;

        /// <summary>
        /// Not readonly because ResumeSyncing replaces it; its cancellation state is the pause flag
        /// used throughout the class.
        /// </summary>
        CancellationTokenSource mCancellationTokenSource;

        readonly IWindowHandler mWindowHandler;
        readonly ICloudDriveOperations mCloudDriveOperations;

        readonly SyncStatus mSyncStatus;
        readonly NewVersionUpdater.INewVersionUpdater mNewVersionUpdater;
        readonly NewVersionNotificationLogic mNewVersionNotificationLogic;

        /// <summary>
        /// Replaced together with the token source on each resume and checked without blocking
        /// before a resume may begin.
        /// </summary>
        ManualResetEventSlim mFinishedEvent;
    }
}
