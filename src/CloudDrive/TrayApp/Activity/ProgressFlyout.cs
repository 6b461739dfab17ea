/*
 * Builds a tray flyout that reports cloud-drive sync activity: a header with a logo, a title and a
 * download-new-version bar, a separator, and one swappable progress panel below. The constructor
 * moves the host window to a screen corner so the flyout opens there, builds the layout, sets the
 * initial title and tray-icon state, hooks the closing event and starts a periodic timer. The
 * Show*Panel methods create each panel lazily, refresh it and route it through
 * ReplaceProgressView, so the container holds one panel at a time. On closing, Dispose detaches
 * the shared bar, unhooks the event and stops the timer, and the window goes back to its saved
 * position.
 */
using System.ComponentModel;
using System.Threading;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

using Codice.Utils;
using PlasticGui.WorkspaceWindow;

namespace CloudDrive.TrayApp.Activity
{
    internal partial class ProgressFlyout : Flyout
    {
        /// <summary>
        /// Lets the flyout push sync state to the tray icon and lets the sync-issues panel ask it
        /// to show the issues view.
        /// </summary>
        internal interface IAppTrayIcon
        {
            void UpdateState(bool isOperationRunning, bool isSyncingPaused);
            void ViewSyncIssues();
        }

        /// <summary>
        /// The cancellation token's IsCancellationRequested is read as the "syncing paused" flag
        /// when the initial state is set. The window position is saved before it is moved, so the
        /// closing handler can put it back.
        /// </summary>
        internal ProgressFlyout(
            Window appWindow,
            DownloadNewVersionBar downloadNewVersionBar,
            IAppTrayIcon appTrayIcon,
            SyncStatus syncStatus,
            CancellationToken cancelToken)
        {
            mWindow = appWindow;
            mDownloadNewVersionBar = downloadNewVersionBar;
            mAppTrayIcon = appTrayIcon;
            mSyncStatus = syncStatus;
            mCancelToken = cancelToken;
            mOriginalWindowPosition = appWindow.Position;

            appWindow.Position = GetWindowPosition(appWindow);

            BuildComponents(mDownloadNewVersionBar);

            UpdateState(
                mTitle,
                mAppTrayIcon,
                mSyncStatus.IsOperationRunning(),
                mCancelToken.IsCancellationRequested);

            EventExceptionsCatcher.SetClosingEvent(
                this,
                ProgressFlyout_Closing,
                mEventsTranslator);

            StartTicking();
        }

        /// <summary>
        /// The download bar is passed in from outside and is only borrowed, so it is taken out of
        /// whatever panel holds it here; an Avalonia control can have only one parent, and it could
        /// not be placed in another view while still attached.
        /// </summary>
        void Dispose()
        {
            ((Panel)mDownloadNewVersionBar?.Parent)?.Children.Remove(mDownloadNewVersionBar);

            EventExceptionsCatcher.UnsetClosingEvent(
                this,
                ProgressFlyout_Closing,
                mEventsTranslator);

            // StopTimer returns early when no timer exists, so a second Dispose does nothing more
            // here.
            StopTimer();
        }

        void ProgressFlyout_Closing(object sender, CancelEventArgs e)
        {
            Dispose();

            // Runs after Dispose so the window returns to where it was before the constructor
            // moved it to the flyout anchor.
            mWindow.Position = mOriginalWindowPosition;
        }

        void StartTicking()
        {
            // Each tick calls UpdateProgress until StopTimer runs; the handler is detached there
            // too so the timer keeps no reference to this flyout.
            mTimer = new PlasticDispatcherTimer(250);
            mTimer.Tick += UpdateProgress;
            mTimer.Start();
        }

        void StopTimer()
        {
            if (mTimer == null)
                return;

            mTimer.Stop();
            mTimer.Tick -= UpdateProgress;
            // Clearing the field is what makes later StopTimer calls return early.
            mTimer = null;
        }

        void ShowDownloadProgressPanel(
            string organizationName,
            string wkPath,
            ProgressData progressData)
        {
            // Each panel is built on first use and kept, so later ticks only refresh it rather
            // than rebuilding it.
            if (mDownloadProgressPanel == null)
                mDownloadProgressPanel = new DownloadProgressPanel();

            mDownloadProgressPanel.Refresh(
                organizationName,
                wkPath,
                progressData);

            ReplaceProgressView(mDownloadProgressPanel);
        }

        void ShowUploadProgressPanel(
            string organizationName,
            string wkPath,
            SyncStatus.UploadStatus uploadStatus)
        {
            if (mUploadProgressPanel == null)
                mUploadProgressPanel = new UploadProgressPanel();

            mUploadProgressPanel.Refresh(
                organizationName,
                wkPath,
                uploadStatus);

            ReplaceProgressView(mUploadProgressPanel);
        }

        void ShowSyncIssuesPanel(
            int workspacesWithSyncIssuesCount)
        {
            if (mSyncIssuesPanel == null)
                mSyncIssuesPanel = new SyncIssuesPanel(mAppTrayIcon);

            mSyncIssuesPanel.Refresh(workspacesWithSyncIssuesCount);

            ReplaceProgressView(mSyncIssuesPanel);
        }

        void ShowUpToDatePanel(SyncStatus.Stage stage)
        {
            if (mUpToDatePanel == null)
                mUpToDatePanel = new UpToDatePanel();

            mUpToDatePanel.Refresh(stage);

            ReplaceProgressView(mUpToDatePanel);
        }

        /// <summary>
        /// Keeps exactly one panel in the container: the previous one is removed before the new one
        /// is added. When the same panel is shown again (the usual case on each tick) the early
        /// return skips needless layout changes.
        /// </summary>
        void ReplaceProgressView(Control control)
        {
            if (mCurrentControl == control)
                return;

            if (mCurrentControl != null)
                mProgressContainerPanel.Children.Remove(mCurrentControl);

            mCurrentControl = control;
            mProgressContainerPanel.Children.Add(control);
        }

        static void UpdateState(
            TextBlock title, IAppTrayIcon appTrayIcon, bool isOperationRunning, bool isSyncingPaused)
        {
            title.Text = GetHeaderTitleText(isOperationRunning, isSyncingPaused);
            appTrayIcon.UpdateState(
                isOperationRunning, isSyncingPaused);
        }

        /// <summary>
        /// Falls back to the primary screen when no screen contains the current window position. On
        /// Mac the anchor is the top-right corner of the working area and the flyout opens below it
        /// (see GetFlyoutPlacement); for example a working area of X 0, Y 25, width 1440 gives the
        /// point (1439, 25).
        /// </summary>
        static PixelPoint GetWindowPosition(
            Window window)
        {
            var screen = window.Screens.ScreenFromPoint(window.Position)
                ?? window.Screens.Primary;

            var workingArea = screen.WorkingArea;

            if (PlatformIdentifier.IsMac())
            return new PixelPoint(
                workingArea.Right - 1,
                workingArea.Y);

            // Elsewhere the anchor is the bottom-right, offset left by the window width, and the
            // flyout opens above it. The working area's edges include its X and Y offset.
            return new PixelPoint(
                workingArea.Right - (int)window.Width - 1,
                workingArea.Bottom - 1);
        }

        /// <summary>
        /// Must match the anchor chosen in GetWindowPosition: below the top edge on Mac, above the
        /// bottom edge elsewhere.
        /// </summary>
        static PlacementMode GetFlyoutPlacement()
        {
            return PlatformIdentifier.IsMac() ?
                PlacementMode.BottomEdgeAlignedRight :
                PlacementMode.TopEdgeAlignedRight;
        }

        /// <summary>
        /// Paused with an operation still running gives the title plus " - Pausing (operation
        /// in-progress) ..."; paused with nothing running gives " - Syncing paused"; not paused
        /// gives the bare title.
        /// </summary>
        static string GetHeaderTitleText(bool isOperationRunning, bool isSyncingPaused)
        {
            if (!isSyncingPaused)
                return CLOUD_DRIVE_TITLE;

            // Display the pausing extra status only if there is an operation running
            return isOperationRunning ?
                CLOUD_DRIVE_TITLE + " - Pausing (operation in-progress) ..." :
                CLOUD_DRIVE_TITLE + " - Syncing paused";
        }

        /// <summary>
        /// Must run before UpdateState in the constructor, because it creates mTitle and the
        /// progress container.
        /// </summary>
        void BuildComponents(DownloadNewVersionBar downloadNewVersionBar)
        {
            mProgressContainerPanel = new Panel();
            mProgressContainerPanel.Margin = new Thickness(20, 0);

            Content = CreateContentPanel(
                CreateTopPanel(downloadNewVersionBar),
                mProgressContainerPanel);

            Placement = GetFlyoutPlacement();
        }

        Panel CreateTopPanel(DownloadNewVersionBar downloadNewVersionBar)
        {
            StackPanel topPanel = new StackPanel();

            topPanel.Children.Add(CreateHeaderPanel(downloadNewVersionBar));
            topPanel.Children.Add(Separators.CreateHorizontalSeparator());

            return topPanel;
        }

        Panel CreateHeaderPanel(DownloadNewVersionBar downloadNewVersionBar)
        {
            DockPanel headerPanel = new DockPanel();

            headerPanel.Margin = new Thickness(10);

            // Starts empty; UpdateState fills in the text.
            mTitle = TextBlocks.CreateTextBlock(string.Empty);
            mTitle.FontWeight = FontWeight.SemiBold;
            mTitle.VerticalAlignment = VerticalAlignment.Center;
            mTitle.Margin = new Thickness(10, 0);

            Image unityLogo = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.UnityLogo), IMAGE_SIZE, IMAGE_SIZE);

            headerPanel.AddChildren(
                leftChildren: new Control[] { unityLogo, mTitle },
                rightChildren: new Control[] { downloadNewVersionBar });

            return headerPanel;
        }

        /// <summary>
        /// The grid has a fixed 580 by 300 size. Rows 0 and 2 are equal star rows that split the
        /// height left after the auto-sized progress row, so the progress panel sits near the
        /// middle and row 2 stays empty as spacing.
        /// </summary>
        static Panel CreateContentPanel(Panel topPanel, Panel progressContainerPanel)
        {
            Grid result = new Grid();
            result.Width = 580;
            result.Height = 300;

            RowDefinition row1Definition = new RowDefinition(
                1, GridUnitType.Star);
            RowDefinition row2Definition = new RowDefinition(
                GridLength.Auto);
            RowDefinition row3Definition = new RowDefinition(
                1, GridUnitType.Star);

            result.RowDefinitions.Add(row1Definition);
            result.RowDefinitions.Add(row2Definition);
            result.RowDefinitions.Add(row3Definition);

            Grid.SetRow(topPanel, 0);
            Grid.SetRow(progressContainerPanel, 1);

            result.Children.Add(topPanel);
            result.Children.Add(progressContainerPanel);

            return result;
        }

        TextBlock mTitle;
        Panel mProgressContainerPanel;
        /// <summary>
        /// The panel now shown in mProgressContainerPanel, or null before the first Show*Panel
        /// call; ReplaceProgressView compares against it by reference.
        /// </summary>
        Control mCurrentControl;

        UpToDatePanel mUpToDatePanel;
        SyncIssuesPanel mSyncIssuesPanel;
        DownloadProgressPanel mDownloadProgressPanel;
        UploadProgressPanel mUploadProgressPanel;

        /// <summary>
        /// Null while stopped; set by StartTicking and cleared by StopTimer.
        /// </summary>
        PlasticDispatcherTimer mTimer;

        readonly PixelPoint mOriginalWindowPosition;

        readonly CancellationToken mCancelToken;
        readonly SyncStatus mSyncStatus;
        readonly IAppTrayIcon mAppTrayIcon;
        readonly DownloadNewVersionBar mDownloadNewVersionBar;
        readonly Window mWindow;
        /// <summary>
        /// Passed to the closing-event catcher in both SetClosingEvent and UnsetClosingEvent, so
        /// the same instance must be used for both.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        const string CLOUD_DRIVE_TITLE = "BranoMex";
        const double IMAGE_SIZE = 22;
    }
}
