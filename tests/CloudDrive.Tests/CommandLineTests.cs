using System;
using System.IO;
using System.Linq;

using Avalonia.Headless.XUnit;

using AppUiFramework.Theme;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;
using PlasticAvalonia.Configuration;
using StandInServer;

using Xunit;

namespace CloudDrive.Tests
{
    /// <summary>
    /// The command line's jobs, as the program's start joins them, on ann's drive; the store's
    /// organization "acme" shares the repository "docs" with her. The program's log goes to one
    /// file, at debug level.
    /// </summary>
    public class CommandLineTests
    {
        /// <summary>
        /// A static constructor runs once, so every test in the class appends to the same log file.
        /// Assertions therefore look for text with Contains rather than comparing the whole log.
        /// </summary>
        static CommandLineTests()
        {
            string configFile = Path.Combine(StartupTests.NewFolder(), "branomex.log.conf");
            WriteLogConfiguration.To(configFile, "branomex", "branomex");
            // This is a plain text replacement, so every "INFO" in the written configuration
            // becomes "DEBUG".
            File.WriteAllText(configFile, File.ReadAllText(configFile).Replace("INFO", "DEBUG"));
            Configurator.Configure(configFile);

            // This is where the configuration written above puts its log, and ReadLog reads from
            // here.
            mLogFile = Path.Combine(Path.GetDirectoryName(configFile), "logs", "branomex.log.txt");
        }

        public CommandLineTests()
        {
            string root = StartupTests.NewFolder();
            Environment.SetEnvironmentVariable(StandInStore.DIR_ENV_VARIABLE, Path.Combine(root, "store"));

            // A share line: the repository, then its comma-separated users.
            SyncTests.WriteStoreFile("docs\tann", "shares.txt");
            // With no branches.txt, /main starts at changeset 0 with an empty tree, so the drive
            // syncs an empty "docs" folder.
            SyncTests.WriteStoreFile("1\t" + Guid.NewGuid(), "repositories", "docs", "repository.txt");

            mAnn = new SyncTests.Drive(root, "ann");
            // Use makes this drive's configuration the current one. The first test calls it again
            // to undo the --clientconf override before checking the next argument set.
            mAnn.Use();
        }

        [Fact]
        public void ConnectionOverridesReachTheClientConfigurationAndABadOneIsLoggedMasked()
        {
            // The folder name holds "=", so the --clientconf value must be taken whole after the
            // first "=" for this file to be read.
            string otherConf = Path.Combine(StartupTests.NewFolder(), "a=b", "client.conf");
            Directory.CreateDirectory(Path.GetDirectoryName(otherConf));
            File.WriteAllText(otherConf, "user=bob");

            new CloudDriveArguments(new[] { "--clientconf=" + otherConf, "--server=other@cloud" });

            Assert.Equal("bob", UserInfo.Get().GetCurrentUserName());
            Assert.Equal("other@cloud", ClientConfig.Get().GetWorkspaceServer());
            // The --server override changes the configuration in memory but leaves the given file
            // as it was.
            Assert.Equal("user=bob", File.ReadAllText(otherConf));

            mAnn.Use();
            // The password holds "=", so the whole value must be masked. "Nope" is not a working
            // mode, so processing fails, and the user stays the one set by Use.
            new CloudDriveArguments(new[] { "--username=carol", "--password=pa=ss", "--token=tok", "--workingmode=Nope" });

            Assert.Equal("ann", UserInfo.Get().GetCurrentUserName());
            string log = ReadLog();
            Assert.Contains("Unexpected error processing arguments. 'Nope' is not a working mode.", log);
            Assert.Contains("Argument: --username=carol", log);
            Assert.Contains("Argument: --password=****", log);
            Assert.Contains("Argument: --token=****", log);
            Assert.DoesNotContain("pa=ss", log);
        }

        [Fact]
        public void ArgumentsAreReadWholeAndLinksBeforeKeyValues()
        {
            // "--skiponboarding=true" still gives false, as asserted below. The last of the
            // repeated --createworkspace values wins, read whole as "b=c". The link holds "=" but
            // is kept as one value.
            CloudDriveArguments args = new CloudDriveArguments(new[]
            {
                "--skiponboarding=true", "--skipregisterapp", "--createworkspace=a",
                "--createworkspace=b=c", "branomex://open/acme/x=y", "--sleepdebug=250"
            });

            Assert.False(args.HasToSkipOnboarding());
            Assert.True(args.HasToSkipRegisterApp());
            Assert.Equal("b=c", args.WorkspaceNameToCreate);
            Assert.Equal("branomex://open/acme/x=y", args.OpenCloudDriveLink);
            Assert.Equal(250, args.SleepInMilliseconds);

            // A link needs both an organization and a workspace. An escaped slash in the name is
            // refused, while %20 decodes to a space.
            Assert.Null(CloudDriveLink.GetWorkspace("branomex://open"));
            Assert.Null(CloudDriveLink.GetWorkspace("branomex://open/acme"));
            Assert.Null(CloudDriveLink.GetWorkspace("branomex://open/acme/a%2Fb"));
            Assert.Equal(
                new CloudDriveLink.Workspace("acme", "my docs"),
                CloudDriveLink.GetWorkspace("branomex://open/acme/my%20docs"));
        }

        [AvaloniaFact]
        public void CreateWorkspaceMakesItConnectedAndTheDriveSyncsIt()
        {
            bool bStarted = false;
            // The spec names the branch /main of docs in acme@cloud. The callback only flips a
            // flag, so jobs run until it has been called.
            CreateWorkspaceOnStartup.CreateUnConnectedWorkspace(
                TraceTimer.Create("Test"), "notes", "br:/main@docs@acme@cloud", () => bStarted = true);
            Ui.RunJobsUntil(() => bStarted);

            StandInRepositories.Repository notes = StandInRepositories.FindByName("acme", "notes");
            // The new repository "notes" records its connection to "docs" in the store.
            Assert.Equal("docs", StandInRepositories.GetUvcsConnection(notes).Name);

            mAnn.RunUntil(() => Directory.Exists(Path.Combine(mAnn.DrivePath, "acme", "notes")));
        }

        [Fact]
        public void BadOrUnknownBranchSpecIsRefusedAndNothingIsCreated()
        {
            // A changeset spec is refused as INCORRECT_SPEC, and an unknown branch as
            // DOES_NOT_EXIST. The check after the loop shows neither leaves a repository behind.
            foreach ((string spec, string key) in new[]
                {
                    ("cs:1@docs@acme@cloud", "INCORRECT_SPEC"),
                    ("br:/nope@docs@acme@cloud", "DOES_NOT_EXIST")
                })
            {
                CmException ex = Assert.Throws<CmException>(() =>
                    CreateWorkspaceOnStartup.CreateUnConnectedWorkspace(
                        TraceTimer.Create("Test"), "other", spec, () => { }));
                Assert.Equal(key, ex.KeyMessage);
            }

            Assert.Null(StandInRepositories.FindByName("acme", "other"));
        }

        [Fact]
        public void LinksOpenTheDriveOrTheWorkspaceOnceItIsSynced()
        {
            // Opening the drive only logs the opening of its path.
            OpenCloudDriveFolder.FromOpenDriveLink(mAnn.DrivePath);
            Assert.Contains("Opening '" + mAnn.DrivePath + "'", ReadLog());

            OpenWorkspaceLinkToProcess link = new OpenWorkspaceLinkToProcess();
            OpenCloudDriveFolder.FromOpenWorkspaceLink(
                mAnn.DrivePath, false, CloudDriveLink.GetWorkspace("branomex://open/acme/docs"), link, null);

            string wkPath = Path.Combine(mAnn.DrivePath, "acme", "docs");
            // The workspace folder is opened only once the drive has synced it. The link is handed
            // to RunUntil, and the test waits for its log line.
            mAnn.RunUntil(() => ReadLog().Contains("Opening '" + wkPath + "'"), link);
            Assert.True(Directory.Exists(wkPath));
        }

        [Fact]
        public void LegacyDriveIsMovedUnderItsPathAndThenSynced()
        {
            // The drive must first sync docs, so there is exactly one workspace for the Single
            // below to move.
            mAnn.RunUntil(() => Directory.Exists(Path.Combine(mAnn.DrivePath, "acme", "docs")));

            string legacyPath = Path.Combine(Path.GetDirectoryName(mAnn.DrivePath), "legacy");
            IWorkspaceHandler handler = CmConnection.Get().GetWorkspaceHandler();
            Assert.True(MoveWorkspace.Try(handler.GetWorkspaceList().Single(), legacyPath, handler, out _));
            File.WriteAllText(Path.Combine(legacyPath, "mine.txt"), "mine");

            // The upgrade returns the legacy folder as the new drive path and moves the workspace
            // to its Personal subfolder, keeping mine.txt.
            Assert.True(UpgradeFromLegacy.Try(out string drivePath));

            Assert.Equal(legacyPath, drivePath);
            Assert.Equal(Path.Combine(legacyPath, "Personal"), handler.GetWorkspaceList().Single().ClientPath);
            Assert.True(File.Exists(Path.Combine(legacyPath, "Personal", "mine.txt")));

            StandInRepositories.Repository docs = StandInRepositories.FindByName("acme", "docs");
            mAnn.DrivePath = drivePath;
            // Syncing from the new path must check mine.txt in on the main branch of docs, and the
            // file then also appears in the drive's acme/docs folder.
            mAnn.RunUntil(() => StandInRepositories.ReadTree(
                docs, StandInRepositories.GetMainBranch(docs).Changeset).ContainsKey("/mine.txt"));
            Assert.True(File.Exists(Path.Combine(legacyPath, "acme", "docs", "mine.txt")));
        }

        static string ReadLog()
        {
            return StartupTests.ReadShared(mLogFile);
        }

        readonly SyncTests.Drive mAnn;

        static readonly string mLogFile;
    }
}
