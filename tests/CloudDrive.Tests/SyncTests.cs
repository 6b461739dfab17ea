/*
 * Runs the drive monitor end to end against a store in a temporary root: the constructor shares
 * repository docs of organization acme with alice and bob, checks in three files as carol and sets
 * up one Drive for each user. Each Drive.RunUntil first switches the process-wide config to its
 * user's folder and starts the monitor with a fresh sync status. It then waits for a condition,
 * cancels, and waits for the monitor to finish, so only one monitor uses the config at a time.
 * Between runs the tests change the store or the drive folders, then read the branch head and
 * tree, the files and the status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.Utils;

using CloudDrive.Monitoring;
using StandInServer;

using Xunit;

namespace CloudDrive.Tests
{
    /// <summary>
    /// Two drives (config folder and drive path each, users alice and bob) sync through one store
    /// whose organization "acme" shares the repository "docs" with them. The config is
    /// process-wide, so the drives' monitors take turns.
    /// </summary>
    public class SyncTests
    {
        public SyncTests()
        {
            mRoot = StartupTests.NewFolder();
            // Process-wide, so the store helpers below and both drives read this test's store.
            Environment.SetEnvironmentVariable(StandInStore.DIR_ENV_VARIABLE, Path.Combine(mRoot, "store"));

            // The share line names the repository and, after a tab, the users it is shared with.
            WriteStoreFile("docs\talice,bob", "shares.txt");
            WriteStoreFile("7\t" + Guid.NewGuid(), "repositories", "docs", "repository.txt");
            // Looked up only after its repository.txt is written.
            mRepository = StandInRepositories.FindByName("acme", "docs");

            Checkin(new Dictionary<string, string>
            {
                { "/readme.txt", "read me" },
                { "/sub/notes.txt", "notes" },
                { "/old/name.txt", "to be moved" }
            });

            mAlice = new Drive(mRoot, "alice");
            mBob = new Drive(mRoot, "bob");
        }

        [Fact]
        public void SharedRepositoryAppearsAsFolderAndGoesWhenUnshared()
        {
            string wkPath = Path.Combine(mAlice.DrivePath, "acme", "docs");

            // The deepest file appearing shows the whole tree has been downloaded.
            mAlice.RunUntil(() => File.Exists(Path.Combine(wkPath, "sub", "notes.txt")));

            Assert.Equal("read me", File.ReadAllText(Path.Combine(wkPath, "readme.txt")));
            Assert.Equal("to be moved", File.ReadAllText(Path.Combine(wkPath, "old", "name.txt")));

            // Unshares docs from alice, leaving only bob on the line.
            WriteStoreFile("docs\tbob", "shares.txt");
            mAlice.RunUntil(() => !Directory.Exists(wkPath));

            // The workspace is also dropped from alice's workspaces list, read through her config
            // as the last run left it, and the emptied organization folder goes too.
            Assert.Empty(WorkspaceDataStore.Get().GetWorkspaces());
            Assert.False(Directory.Exists(Path.Combine(mAlice.DrivePath, "acme")));
        }

        [Fact]
        public void WorkspaceThatCannotBeMovedIsMadeAgainAtItsPlace()
        {
            string wkPath = mAlice.SyncDocs();

            // Registered at another folder of the drive, which is gone, as is the workspace's own.
            WorkspaceInfo wk = WorkspaceDataStore.Get().GetWorkspaces().Single();
            // The registered path moves to Personal, which does not exist, and the folder at
            // acme/docs is deleted, so the workspace is at neither place.
            CmConnection.Get().GetWorkspaceHandler().ChangeWorkspaceLocation(wk, Path.Combine(mAlice.DrivePath, "Personal"));
            Directory.Delete(wkPath, true);

            // The monitor makes the workspace again at acme/docs and registers that path.
            mAlice.RunUntil(() => File.Exists(Path.Combine(wkPath, "readme.txt")));
            Assert.Equal(wkPath, WorkspaceDataStore.Get().GetWorkspaces().Single().ClientPath);
        }

        [Fact]
        public void ChangesOfBothDrivesReachTheStoreAndEachOther()
        {
            string aliceWk = mAlice.SyncDocs();
            string bobWk = mBob.SyncDocs();

            // One change of each kind: add, edit, delete, and a move into a new folder.
            File.WriteAllText(Path.Combine(aliceWk, "new.txt"), "added");
            File.AppendAllText(Path.Combine(aliceWk, "readme.txt"), " now");
            File.Delete(Path.Combine(aliceWk, "sub", "notes.txt"));
            Directory.CreateDirectory(Path.Combine(aliceWk, "new"));
            File.Move(Path.Combine(aliceWk, "old", "name.txt"), Path.Combine(aliceWk, "new", "name.txt"));
            File.WriteAllText(Path.Combine(bobWk, "bob.txt"), "from bob");

            long head = GetHead();
            // Only alice's monitor runs, so bob.txt stays local to bob for now.
            mAlice.RunUntil(() => GetHead() > head);

            Dictionary<string, RevisionInfo> tree = StandInRepositories.ReadTree(mRepository, GetHead());
            // Only file paths are keys, so the emptied folders sub and old leave no entry.
            Assert.Equal(new[] { "/new.txt", "/new/name.txt", "/readme.txt" }, tree.Keys.OrderBy(k => k));
            // All of alice's changes went into a single changeset.
            Assert.Equal(head + 1, GetHead());

            // Bob's run must both download alice's changeset and upload bob.txt before it stops.
            mBob.RunUntil(() => File.Exists(Path.Combine(bobWk, "new", "name.txt")) &&
                StandInRepositories.ReadTree(mRepository, GetHead()).ContainsKey("/bob.txt"));

            Assert.Equal("read me now", File.ReadAllText(Path.Combine(bobWk, "readme.txt")));
            Assert.Equal("added", File.ReadAllText(Path.Combine(bobWk, "new.txt")));
            // Folders left empty by alice's delete and move are removed on bob's side too.
            Assert.False(Directory.Exists(Path.Combine(bobWk, "sub")));
            Assert.False(Directory.Exists(Path.Combine(bobWk, "old")));

            mAlice.RunUntil(() => File.Exists(Path.Combine(aliceWk, "bob.txt")));
            Assert.Equal("from bob", File.ReadAllText(Path.Combine(aliceWk, "bob.txt")));
        }

        [Fact]
        public void SameFileChangedInBothDrivesGivesASyncIssueAndKeepsTheLocalEdit()
        {
            string aliceWk = mAlice.SyncDocs();
            string bobWk = mBob.SyncDocs();

            File.WriteAllText(Path.Combine(aliceWk, "readme.txt"), "alice's edit");
            File.WriteAllText(Path.Combine(bobWk, "readme.txt"), "bob's edit");

            long head = GetHead();
            // Alice's edit reaches the store first.
            mAlice.RunUntil(() => GetHead() > head);

            // The condition reads mBob.Status, which RunUntil sets to the new status before the
            // monitor starts.
            SyncStatus bobStatus = mBob.RunUntil(
                () => mBob.Status.GetWorkspaceSyncIssues().Count > 0);

            SyncStatus.WorkspaceSyncIssues issues = bobStatus.GetWorkspaceSyncIssues().Single().Value;
            Assert.Equal("readme.txt", issues.DownloadIssues.Single().Path);
            Assert.Equal("bob's edit", File.ReadAllText(Path.Combine(bobWk, "readme.txt")));
            // The head did not move again, so bob's edit was not checked in; the stored hash
            // matching alice's file shows the store kept her content.
            Assert.Equal(head + 1, GetHead());
            Assert.Equal(
                StandInRepositories.ComputeHash(Path.Combine(aliceWk, "readme.txt")),
                StandInRepositories.ReadTree(mRepository, GetHead())["/readme.txt"].Hash);
        }

        [Fact]
        public void PausingStopsAfterTheCurrentPassAndLeavesTheStatusWaiting()
        {
            Dictionary<string, string> files = new Dictionary<string, string>();
            // 400 files make downloading last long enough to be caught in progress.
            for (int i = 0; i < 400; i++)
                files["/many/file" + i + ".txt"] = "content " + i;
            Checkin(files);

            // The run stops while files are still downloading; RunUntil cancels the monitor there
            // and waits for it to finish.
            SyncStatus status = mAlice.RunUntil(() =>
                mAlice.Status.GetCurrentProgress().WorkspaceProgress.Stage == SyncStatus.Stage.Downloading);

            // After cancelling, no operation runs and the stage is back at Waiting rather than
            // Downloading.
            Assert.False(status.IsOperationRunning());
            Assert.Equal(SyncStatus.Stage.Waiting, status.GetCurrentProgress().WorkspaceProgress.Stage);
        }

        long GetHead()
        {
            // The changeset the main branch points to; tests compare it before and after a run to
            // count checkins.
            return StandInRepositories.GetMainBranch(mRepository).Changeset;
        }

        void Checkin(Dictionary<string, string> files)
        {
            Checkin(mRepository, files);
        }

        /// <summary>
        /// Another user's changeset on the main branch: the files' new contents by path.
        /// </summary>
        internal static void Checkin(StandInRepositories.Repository repository, Dictionary<string, string> files)
        {
            // The new tree starts from the head's, so paths not named in files keep their
            // revisions; this cannot remove a file.
            long head = StandInRepositories.GetMainBranch(repository).Changeset;
            Dictionary<string, RevisionInfo> tree = StandInRepositories.ReadTree(repository, head);
            // One temporary file is rewritten for every entry, in a fresh folder per call.
            string tmpFile = Path.Combine(StartupTests.NewFolder(), "content.tmp");

            foreach (KeyValuePair<string, string> file in files)
            {
                File.WriteAllText(tmpFile, file.Value);
                // The content is stored under its hash, and the tree entry records that hash and
                // the length, adding the path or replacing its revision.
                string hash = StandInRepositories.ComputeHash(tmpFile);
                StandInRepositories.WriteContent(repository, hash, tmpFile);
                tree[file.Key] = RevisionInfo.ForFile(hash, new FileInfo(tmpFile).Length);
            }

            // Checked in on top of head as carol, so both drives see a change made by a third
            // user.
            StandInRepositories.Checkin(repository, head, tree, "carol", "files");
        }

        internal static void WriteStoreFile(string text, params string[] path)
        {
            // For example, text "docs\tbob" with path shares.txt goes to
            // organizations/acme/shares.txt in the store, with a trailing newline.
            List<string> relativePath = new List<string> { "organizations", "acme" };
            relativePath.AddRange(path);
            string file = StandInStore.GetPath(relativePath.ToArray());
            // Missing folders such as repositories/docs are created first.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text + Environment.NewLine);
        }

        readonly string mRoot;
        readonly StandInRepositories.Repository mRepository;
        readonly Drive mAlice;
        readonly Drive mBob;

        /// <summary>
        /// One program: its config folder (client.conf names the user and the server) and its
        /// drive path. Each run sets the process-wide config as the program's start does, then
        /// runs the monitor until the condition holds and pauses it.
        /// </summary>
        /// <summary>
        /// The config folder as the program's start sets it up before the UI starts.
        /// </summary>
        internal static void UseConfigFolder(string configFolder)
        {
            // The config folder is set first; the working dir, the workspaces file name and the
            // wkspaces folder for workspace metadata come after it, the same folder StartupTests
            // checks for .branomex-<id>.
            UserConfigFolder.Initialize(configFolder);
            ClientConfig.UseCloudDriveWorkingDir();
            WorkspacesFile.SetName(Constants.CLOUD_DRIVE_WORKSPACES_FILE);
            WorkspaceConfigFile.EnableWorkspaceMetadataOutsideWorkspaceFolder(
                UserConfigFolder.GetSubFolder("wkspaces"));
        }

        internal class Drive
        {
            /// <summary>
            /// Status is replaced on every run; conditions read it through this field.
            /// </summary>
            internal string DrivePath;
            internal SyncStatus Status;

            internal Drive(string root, string user)
            {
                // Each user gets its own config and drive folder under the shared root.
                mConfigFolder = Path.Combine(root, "config-" + user);
                DrivePath = Path.Combine(root, "drive-" + user);

                Directory.CreateDirectory(mConfigFolder);
                // client.conf names the user and the server acme@cloud, matching the organization
                // acme that the store files are written under.
                File.WriteAllText(Path.Combine(mConfigFolder, "client.conf"),
                    "user=" + user + Environment.NewLine + "server=acme@cloud" + Environment.NewLine);
            }

            internal string SyncDocs()
            {
                string result = Path.Combine(DrivePath, "acme", "docs");
                // Returns once readme.txt exists, so the initial checkin has arrived.
                RunUntil(() => File.Exists(Path.Combine(result, "readme.txt")));
                return result;
            }

            internal void Use()
            {
                UseConfigFolder(mConfigFolder);
            }

            internal SyncStatus RunUntil(Func<bool> condition, OpenWorkspaceLinkToProcess link = null)
            {
                // The config is process-wide, so it is switched to this drive before each run.
                Use();
                Status = new SyncStatus();

                using (CancellationTokenSource cancelTokenSource = new CancellationTokenSource())
                using (ManualResetEventSlim finishedEvent = new ManualResetEventSlim())
                {
                    // All three periods are 50 ms so passes repeat quickly; the status and the
                    // finished event are what this method watches.
                    MonitorCloudDrive.Start(
                        DrivePath, PERIOD, PERIOD, PERIOD, cancelTokenSource.Token, null,
                        link ?? new OpenWorkspaceLinkToProcess(), Status, finishedEvent);

                    bool bConditionMet;
                    DateTime limit = DateTime.UtcNow.AddSeconds(30);
                    // Polls every millisecond for up to 30 seconds, keeping the condition's last
                    // result.
                    while (!(bConditionMet = condition()) && DateTime.UtcNow < limit)
                        Thread.Sleep(1);

                    // Cancelled before the assertion, so the monitor is told to stop even when the
                    // condition never held.
                    cancelTokenSource.Cancel();

                    Assert.True(bConditionMet);
                    // Waiting for the monitor to finish keeps it from still running when the next
                    // run switches the config.
                    Assert.True(finishedEvent.Wait(TimeSpan.FromSeconds(30)));
                }

                return Status;
            }

            readonly string mConfigFolder;

            static readonly TimeSpan PERIOD = TimeSpan.FromMilliseconds(50);
        }
    }
}
