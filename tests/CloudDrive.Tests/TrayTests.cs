/*
 * Drives the tray application end to end on Avalonia's headless platform. Each test builds a new
 * store folder and config folder, then either starts App through the fake desktop lifetime below
 * or builds AppTrayIcon directly over a SyncStatus and finished event that the test drives itself.
 * It then clicks native tray menu items and polls with RunJobsUntil until the monitor, the sync
 * loop or a dialog reaches the expected state. Message boxes are answered by a recurring
 * dispatcher check that records their first text in mMessages. Opening folders and web pages is
 * observed only through "Opening '...'" messages in a static in-memory log4net appender. Dispose
 * ends whatever the test started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using Xunit;

using static CloudDrive.Tests.Ui;

using AppUiFramework.Theme;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.WebApi;
using Codice.Client.GameUI.Checkin;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.Utils;
using PlasticAvalonia.Ui;
using PlasticGui.Help;
using StandInServer;

using CloudDrive.Startup;
using CloudDrive.TrayApp;

namespace CloudDrive.Tests
{
    /// <summary>
    /// The program as App starts it with a drive path set: the tray icon's menu over the drive of
    /// user ann, whose organization "acme" shares the repository "docs" with her. The monitor
    /// runs with short periods.
    /// </summary>
    public class TrayTests : IDisposable
    {
        public TrayTests()
        {
            // Each test gets its own root folder; the store location is read from an environment
            // variable, so setting it here sends every store read and write of this test under the
            // root.
            mRoot = StartupTests.NewFolder();
            Environment.SetEnvironmentVariable(StandInStore.DIR_ENV_VARIABLE, Path.Combine(mRoot, "store"));
            // Store files hold tab-separated records: here one user, ann, and organization acme,
            // whose record names ann.
            WriteStoreFile("ann\t1", "users.txt");
            WriteStoreFile("acme\teu\tann", "organizations.txt");
            Share("acme", "docs");
            // Gives docs a first revision holding readme.txt, so the drive has a file to download
            // once the workspace exists.
            SyncTests.Checkin(Docs, new Dictionary<string, string> { { "/readme.txt", "read me" } });

            string configFolder = Path.Combine(mRoot, "config");
            Directory.CreateDirectory(configFolder);
            // The server value is organization@cloud, so ann starts signed in to acme.
            File.WriteAllLines(Path.Combine(configFolder, "client.conf"), new[] { "user=ann", "server=acme@cloud" });
            mConfigFile = Path.Combine(configFolder, Constants.CLOUD_DRIVE_CONFIG_FILE);
            // Each period parses as a TimeSpan of 50 ms, so the monitor's passes come fast enough
            // for the 10-second limit of RunJobsUntil.
            File.WriteAllLines(mConfigFile, new[]
            {
                "clouddrivepath=" + DrivePath,
                "updateorganizationsperiod=00:00:00.05",
                "updateworkspacelistperiod=00:00:00.05",
                "updateworkspacecontentperiod=00:00:00.05"
            });

            SyncTests.UseConfigFolder(configFolder);
        }

        /// <summary>
        /// With one synced workspace the item opens that workspace's folder; once a second
        /// repository is shared and synced, it opens the drive root instead.
        /// </summary>
        [AvaloniaFact]
        public void OpenDriveFolderOpensTheOnlyWorkspaceElseTheDriveRoot()
        {
            Start();
            string docs = SyncedWorkspace("acme", "docs");

            Click(Item("Open Drive folder"));
            Assert.Contains("Opening '" + docs + "'", LogMessages());

            // Sharing notes with ann makes the monitor create a second workspace on a later pass.
            Share("acme", "notes");
            SyncedWorkspace("acme", "notes");

            Click(Item("Open Drive folder"));
            Assert.Contains("Opening '" + DrivePath + "'", LogMessages());
        }

        [AvaloniaFact]
        public void OpenUnityCloudOpensTheDashboardOfEachAvailableOrganizationOfTheUser()
        {
            Start();
            SyncedWorkspace("acme", "docs");

            // With a single organization the item has no submenu, and clicking it opens acme's
            // dashboard address directly.
            RunJobsUntil(() => Item("Open Unity Cloud").Menu == null);
            Click(Item("Open Unity Cloud"));
            Assert.Contains(LogMessages(), m => m.StartsWith("Opening 'https://") && m.Contains("/acme/"));

            // A new organization of the user; "gamma" has no folder in the store, so no server.
            Share("beta", "art");
            WriteStoreFile("acme\teu\tann\nbeta\teu\tann\ngamma\teu\tann", "organizations.txt");

            // A submenu appears once more than one organization is available; its items must be
            // exactly acme then beta.
            RunJobsUntil(() => Item("Open Unity Cloud").Menu != null);
            NativeMenuItem[] organizations = Item("Open Unity Cloud").Menu.Items.OfType<NativeMenuItem>().ToArray();
            Assert.Equal(new[] { "acme", "beta" }, organizations.Select(i => i.Header));

            // organizations[1] is beta, so the opened address must hold "/beta/".
            Click(organizations[1]);
            Assert.Contains(LogMessages(), m => m.StartsWith("Opening 'https://") && m.Contains("/beta/"));
        }

        [AvaloniaFact]
        public void NotificationsListTheIssuesOfEachWorkspaceOpenItsFolderAndCopyTheReport()
        {
            Start();
            string docs = SyncedWorkspace("acme", "docs");
            // Waits until the first download has written the file, so the file is known to both
            // sides before it is changed.
            RunJobsUntil(() => File.Exists(Path.Combine(docs, "readme.txt")));

            Click(Item("Notifications"));
            Window dialog = mLifetime.MainWindow.OwnedWindows.Single();
            Assert.Contains("There are no sync issues", Texts(dialog));
            Ui.Click(FindButton(dialog, "Close"));

            // Changed on both sides while the program is not running.
            Quit();
            File.WriteAllText(Path.Combine(docs, "readme.txt"), "ann's edit");
            SyncTests.Checkin(Docs, new Dictionary<string, string> { { "/readme.txt", "carol's edit" } });
            Start();

            Click(Item("Show activity"));
            // One workspace in conflict gives the singular count text "1 folder has sync issues".
            RunJobsUntil(() => FlyoutTexts().Contains("1 folder has sync issues"));

            Click(Item("Notifications"));
            dialog = mLifetime.MainWindow.OwnedWindows.Single();
            Assert.Contains("docs", Texts(dialog));
            Assert.Contains("readme.txt", Texts(dialog));

            // The dialog's only button with a context menu carries the issue's actions.
            ContextMenu actions = dialog.GetVisualDescendants().OfType<Button>().Single(b => b.ContextMenu != null).ContextMenu;
            Click(actions, "Open in Explorer");
            Assert.Contains("Opening '" + docs + "'", LogMessages());

            Click(actions, "Copy to clipboard");
            // Reading the clipboard is asynchronous, so the check waits on its result and polls
            // until the copied report holds the file name.
            RunJobsUntil(() => TopLevel.GetTopLevel(dialog).Clipboard.TryGetTextAsync().Result?.Contains("readme.txt") == true);
            Ui.Click(FindButton(dialog, "Close"));
        }

        [AvaloniaFact]
        public void ShowActivityShowsWhatTheSyncLoopDoesThenTheIssuesOrUpToDate()
        {
            // No monitor runs here; the test plays the sync loop by setting stages on this status,
            // and the finished event is never set.
            SyncStatus status = new SyncStatus();
            StartTrayIcon(status, new ManualResetEventSlim());
            string docs = Path.Combine(DrivePath, "acme", "docs");

            Click(Item("Show activity"));
            RunJobsUntil(() => FlyoutTexts().Contains("Your files are up to date"));

            // 1024 of 2048 bytes shows as "1 KB of 2 KB", and the current file "/b.txt" shows by
            // its name only, "b.txt".
            status.SetUploadingStage("acme", docs, null, new CheckinProgress
            {
                TotalSize = 2048, UploadedSize = 1024, TotalFiles = 2, UploadedFiles = 1, CurrentFile = "/b.txt"
            });
            // StartsWith, since the progress line may carry more text after the counts.
            RunJobsUntil(() => FlyoutTexts().Any(t => t.StartsWith("Uploaded 1 KB of 2 KB (1 of 2 files to upload)")));
            Assert.Contains("docs@acme", FlyoutTexts());
            Assert.Contains("Uploading file b.txt", FlyoutTexts());

            // 1024 of 3072 bytes shows as "1 KB of 3 KB", with 1 of 3 files.
            status.SetDownloadingStage("acme", docs, new UpdateProgress
            {
                SizeToDownload = 3072, DownloadedSize = 1024, FilesToDownload = 3, DownloadedFiles = 1
            });
            RunJobsUntil(() => FlyoutTexts().Contains("Downloaded 1 KB of 3 KB (1 of 3 files to download)"));

            WorkspaceInfo wkInfo = new WorkspaceInfo("docs", docs, Guid.NewGuid());
            // A monitor issue on the workspace, then the waiting stage, makes the flyout show the
            // issue count instead of a stage.
            status.UpdateWorkspaceSyncIssues(wkInfo, SyncStatus.WorkspaceSyncIssues.BuildForMonitorIssue(
                DateTime.UtcNow, new ErrorMessage(docs, "The server is down.")));
            status.SetWaitingStage();
            RunJobsUntil(() => FlyoutTexts().Contains("1 folder has sync issues"));

            // With no workspaces left the flyout goes back to "Your files are up to date".
            status.UpdateWorkspaces(new HashSet<WorkspaceInfo>());
            RunJobsUntil(() => FlyoutTexts().Contains("Your files are up to date"));
        }

        [AvaloniaFact]
        public void PauseStopsSyncingAcrossARestartUntilResumed()
        {
            Start();
            string docs = SyncedWorkspace("acme", "docs");
            Click(Item("Show activity"));

            // Pausing is saved in the drive config at once, which is what makes it survive the
            // restart below.
            Click(Item("Pause syncing"));
            Assert.Contains("issyncingpaused=true", File.ReadAllLines(mConfigFile));
            Quit();

            // Written while the program is not running, so only a running, unpaused loop can check
            // it in.
            File.WriteAllText(Path.Combine(docs, "new.txt"), "new");
            Start();
            // The paused state comes back from the config: the tooltip ends with the paused text
            // right after start.
            Assert.EndsWith("Syncing paused", mTrayIcon.ToolTipText);
            Click(Item("Show activity"));
            // Letting the flyout settle gives the loop time to run before the head tree is checked
            // for the new file.
            RunJobsUntil(() => FlyoutTexts().Contains("Your files are up to date"));
            Assert.Contains("BranoMex - Syncing paused", FlyoutTexts());
            Assert.False(HeadTree().ContainsKey("/new.txt"));

            // Resuming removes the config line, restores the plain tooltip and uploads the new
            // file.
            Click(Item("Resume syncing"));
            RunJobsUntil(() => HeadTree().ContainsKey("/new.txt"));

            Assert.DoesNotContain("issyncingpaused=true", File.ReadAllLines(mConfigFile));
            Assert.Equal("BranoMex " + PlasticGui.GetAboutDialogData.PlasticSCMVersion(), mTrayIcon.ToolTipText);
            Assert.True(HasItem("Pause syncing"));
            // No message box was shown during the whole pause and resume.
            Assert.Empty(mMessages);
        }

        [AvaloniaFact]
        public void ResumingBeforeTheSyncLoopHasStoppedShowsAnError()
        {
            // The finished event is never set, so the loop never reports that it has stopped.
            StartTrayIcon(new SyncStatus(), new ManualResetEventSlim());

            Click(Item("Pause syncing"));
            // Resume right after pause finds the loop still running: a message box refuses it and
            // the menu keeps "Resume syncing".
            Click(Item("Resume syncing"));
            Assert.StartsWith("There is an operation in progress", mMessages.Single());
            Assert.True(HasItem("Resume syncing"));
        }

        [AvaloniaFact]
        public void CheckForUpdatesShowsTheNewerVersionDownloadsItAndUpgradesElseUpToDate()
        {
            // Paused from the start, so no syncing runs during the upgrade.
            File.AppendAllLines(mConfigFile, new[] { "issyncingpaused=true" });
            // The new-version record: version 99.0, an empty link, the release text and the
            // package path under the store folder.
            WriteStoreFile("version=99.0\nlink=\ntext=Faster.\npackage=packages/upgrade.bin", "newversion.txt");
            // A 200000-byte package, so the download shows progress in the flyout before it
            // completes.
            WriteStoreFile(new string('u', 200000), "packages", "upgrade.bin");
            Start();

            // The item appears only after the check has found the newer version.
            RunJobsUntil(() => HasItem("Update BranoMex"));
            Click(Item("Update BranoMex"));
            Window dialog = mLifetime.MainWindow.OwnedWindows.Single();
            Assert.Contains("99.0", Texts(dialog));

            Ui.Click(FindButton(dialog, "Download update"));
            RunJobsUntil(() => FlyoutTexts().Any(t => t.StartsWith("Downloading update")));
            RunJobsUntil(() => HasItem("Install new version"));

            // The "Restart and upgrade" button is in the flyout over the hidden window, not in a
            // dialog.
            Ui.Click(mLifetime.MainWindow.GetVisualDescendants().OfType<Button>()
                .Single(b => b.Content as string == "Restart and upgrade"));
            // Upgrading shuts the program down through the lifetime's Shutdown.
            Assert.True(mLifetime.IsShutDown);

            // Without the new-version record the next check reports that no new version is
            // available.
            File.Delete(StandInStore.GetPath("newversion.txt"));
            Start();
            Click(Item("Check for updates"));
            dialog = mLifetime.MainWindow.OwnedWindows.Single();
            RunJobsUntil(() => Texts(dialog).Contains("No new version available"));
            Ui.Click(FindButton(dialog, "Close"));
        }

        [AvaloniaFact]
        public void AppMenuPutsAboutAndWebsiteBeforeTheDefaultQuitItemRenamed()
        {
            // The default menu the desktop gives an application; App must rework it during
            // framework initialization.
            Start(new NativeMenu { new NativeMenuItem("About Avalonia"), new NativeMenuItem("Quit Avalonia") });

            // Two items of App's own come first, then the default quit item under the program's
            // name; "About Avalonia" is not kept.
            Assert.Equal(new[] { "About BranoMex", "BranoMex Website...", "Quit BranoMex" },
                NativeMenu.GetMenu(mApp).Items.OfType<NativeMenuItem>().Select(i => i.Header));
        }

        [AvaloniaFact]
        public void AboutOpensTheAboutDialogAndQuitStopsSyncingAndEnds()
        {
            Start();
            SyncedWorkspace("acme", "docs");

            Click(Item("About BranoMex"));
            Window dialog = mLifetime.MainWindow.OwnedWindows.Single();
            Assert.Contains("About Cloud Drive", Texts(dialog));
            Ui.Click(FindButton(dialog, "Close"));

            Click(Item("Quit BranoMex"));
            RunJobsUntil(() => mLifetime.IsShutDown);
            // Quitting clears the lifetime's main window as well as shutting it down.
            Assert.Null(mLifetime.MainWindow);
        }

        /// <summary>
        /// A directly built icon is disposed; a started program is quit unless it already shut
        /// down.
        /// </summary>
        public void Dispose()
        {
            if (mBuiltTrayIcon != null)
                mBuiltTrayIcon.Dispose();
            else if (!mLifetime.IsShutDown)
                Quit();

            // A null list ends the AnswerMessages chain: its condition holds at once and the
            // action returns without arming another check.
            mMessages = null;
        }

        /// <summary>
        /// Looked up on each use, since the store changes during a test.
        /// </summary>
        StandInRepositories.Repository Docs { get { return StandInRepositories.FindByName("acme", "docs"); } }

        string DrivePath { get { return Path.Combine(mRoot, "drive"); } }

        /// <summary>
        /// The program's log is kept in memory.
        /// </summary>
        static TrayTests()
        {
            // Routes every event of the log repository of the assembly holding
            // Codice.LogWrapper.LogManager into the in-memory appender, once for all tests.
            log4net.Config.BasicConfigurator.Configure(
                log4net.LogManager.GetRepository(typeof(Codice.LogWrapper.LogManager).Assembly), mLog);
        }

        static string[] LogMessages()
        {
            // Holds every rendered message since the appender was set up, so checks use Contains.
            return mLog.GetEvents().Select(e => e.RenderedMessage).ToArray();
        }

        /// <summary>
        /// As the desktop starts the application; message boxes are owned by its hidden window.
        /// The desktop may give the application its default menu.
        /// </summary>
        void Start(NativeMenu appMenu = null)
        {
            // The proxy is both the interface handed to App and the TestLifetime the test reads
            // MainWindow and IsShutDown from.
            mLifetime = TestLifetime.Create(out IClassicDesktopStyleApplicationLifetime lifetime);
            mApp = new App { ApplicationLifetime = lifetime };
            // Set before framework initialization so App finds the desktop's default menu when it
            // builds its own.
            if (appMenu != null)
                NativeMenu.SetMenu(mApp, appMenu);
            mApp.OnFrameworkInitializationCompleted();

            // Single fails the test if App added no tray icon or more than one.
            mTrayIcon = TrayIcon.GetIcons(mApp).Single();
            // The hidden window App set as main window during initialization; message boxes are
            // owned by it.
            mAppWindow = mLifetime.MainWindow;
            // Message boxes get this owner and this title, which is how MessageBox() finds them.
            GuiMessage.Initialize(new PlasticGuiMessage(mAppWindow), "BranoMex");
            AnswerMessages();
        }

        /// <summary>
        /// The tray icon as App builds it when the drive starts, over a sync status and a loop
        /// that the test plays; no monitor runs.
        /// </summary>
        void StartTrayIcon(SyncStatus status, ManualResetEventSlim finishedEvent)
        {
            mLifetime = TestLifetime.Create(out IClassicDesktopStyleApplicationLifetime lifetime);
            // LaunchAppWindow sets the hidden main window through the proxy lifetime.
            WindowHandler windowHandler = new WindowHandler(new PlasticWebRestApi(), new GuiHelpEvents(), lifetime);
            windowHandler.LaunchAppWindow(TraceTimer.Create("test"));
            mApp = new App();

            // The three periods are zero and only acme is listed; with no monitor, status and
            // finishedEvent are all the loop state the icon sees.
            mBuiltTrayIcon = new AppTrayIcon(mApp, new PlasticWebRestApi(), new List<string> { "acme" },
                mConfigFile, DrivePath, false, TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero,
                new CancellationTokenSource(), windowHandler, windowHandler, mApp, status, finishedEvent);

            mTrayIcon = TrayIcon.GetIcons(mApp).Single();
            mAppWindow = mLifetime.MainWindow;
            GuiMessage.Initialize(new PlasticGuiMessage(mAppWindow), "BranoMex");
            AnswerMessages();
        }

        void Quit()
        {
            Click(Item("Quit BranoMex"));
            // The quit item shuts the lifetime down, possibly on a later dispatcher job, hence the
            // wait.
            RunJobsUntil(() => mLifetime.IsShutDown);
        }

        NativeMenuItem Item(string header)
        {
            // Single throws if the header is missing or appears twice, so a menu with duplicates
            // fails the test.
            return mTrayIcon.Menu.Items.OfType<NativeMenuItem>().Single(i => i.Header == header);
        }

        bool HasItem(string header)
        {
            return mTrayIcon.Menu.Items.OfType<NativeMenuItem>().Any(i => i.Header == header);
        }

        /// <summary>
        /// Raises the click as the native menu exporter would.
        /// </summary>
        static void Click(NativeMenuItem item)
        {
            ((INativeMenuItemExporterEventsImplBridge)item).RaiseClicked();
        }

        static void Click(ContextMenu menu, string header)
        {
            // The header is cast to string, so only text headers match.
            menu.Items.OfType<MenuItem>().Single(i => (string)i.Header == header)
                .RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        /// <summary>
        /// Answers each message box that the program shows until the test ends, keeping its text.
        /// </summary>
        void AnswerMessages()
        {
            // Polls every 20 ms on the dispatcher; the condition also holds when mMessages is
            // null, so the chain can end.
            When(() => mMessages == null || MessageBox() != null, () =>
            {
                if (mMessages == null)
                    return;

                // Keeps the box's first text, which tests compare with StartsWith or Assert.Empty.
                mMessages.Add(Texts(MessageBox())[0]);
                Ui.Click(FindButton(MessageBox(), "OK"));
                // When runs its action only once, so it is armed again for the next message box.
                AnswerMessages();
            });
        }

        /// <summary>
        /// The texts of the activity flyout, which opens over the hidden window.
        /// </summary>
        string[] FlyoutTexts()
        {
            // Reads the main window's visual tree, not its logical tree.
            return mLifetime.MainWindow.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToArray();
        }

        Window MessageBox()
        {
            // Null when no message box is open; SingleOrDefault throws if two are open at once.
            return mAppWindow.OwnedWindows.SingleOrDefault(w => w.Title == "BranoMex");
        }

        /// <summary>
        /// The workspace's folder, once the monitor has registered it.
        /// </summary>
        string SyncedWorkspace(string organization, string repository)
        {
            string result = Path.Combine(DrivePath, organization, repository);
            // Waits for the monitor to register a workspace whose client path is
            // drive/organization/repository.
            RunJobsUntil(() => WorkspaceDataStore.Get().GetWorkspaces().Exists(w => w.ClientPath == result));
            return result;
        }

        Dictionary<string, RevisionInfo> HeadTree()
        {
            // The files of the head changeset of docs's main branch, keyed by path such as
            // "/new.txt".
            return StandInRepositories.ReadTree(Docs, StandInRepositories.GetMainBranch(Docs).Changeset);
        }

        static void Share(string organization, string repository)
        {
            // Creates the repository only when missing, so sharing one again only adds ann.
            if (StandInRepositories.FindByName(organization, repository) == null)
                StandInRepositories.CreateRepository(organization, repository);
            StandInRepositories.ShareRepository(organization, repository, "ann");
        }

        static void WriteStoreFile(string text, params string[] path)
        {
            string file = StandInStore.GetPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // A trailing newline ends the last record.
            File.WriteAllText(file, text + Environment.NewLine);
        }

        readonly string mRoot;
        readonly string mConfigFile;

        App mApp;
        AppTrayIcon mBuiltTrayIcon;
        TestLifetime mLifetime;
        TrayIcon mTrayIcon;
        Window mAppWindow;
        /// <summary>
        /// Set to null in Dispose to stop the message answering.
        /// </summary>
        List<string> mMessages = new List<string>();

        /// <summary>
        /// Shared by all tests and never cleared.
        /// </summary>
        static readonly log4net.Appender.MemoryAppender mLog = new log4net.Appender.MemoryAppender();

        /// <summary>
        /// The desktop lifetime as the program uses it: it keeps the main window and, shutting
        /// down, tells the application it exits; the test session's dispatcher keeps running.
        /// </summary>
        public class TestLifetime : DispatchProxy
        {
            /// <summary>
            /// Set only by Shutdown; MainWindow is kept only through the property setter.
            /// </summary>
            internal bool IsShutDown;
            internal Window MainWindow;

            internal static TestLifetime Create(out IClassicDesktopStyleApplicationLifetime lifetime)
            {
                // DispatchProxy makes a TestLifetime subclass that implements the interface, so
                // the cast through object gives the same instance.
                lifetime = Create<IClassicDesktopStyleApplicationLifetime, TestLifetime>();
                return (TestLifetime)(object)lifetime;
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Members are matched by name, properties through their accessor names; any other
                // member does nothing and returns null.
                switch (method.Name)
                {
                    case "set_MainWindow":
                        MainWindow = (Window)args[0];
                        return null;
                    case "get_MainWindow":
                        return MainWindow;
                    case "get_Windows":
                        // No open windows are reported.
                        return new Window[0];
                    case "add_Exit":
                        // Handlers are combined, so each one that subscribed is called on
                        // shutdown.
                        mExit += (EventHandler<ControlledApplicationLifetimeExitEventArgs>)args[0];
                        return null;
                    case "Shutdown":
                        IsShutDown = true;
                        // Exit is raised with code 0 so App's exit handling runs as on a real
                        // desktop.
                        mExit?.Invoke(this, new ControlledApplicationLifetimeExitEventArgs(0));
                        return null;
                    default:
                        return null;
                }
            }

            EventHandler<ControlledApplicationLifetimeExitEventArgs> mExit;
        }
    }
}
