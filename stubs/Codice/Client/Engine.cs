// Stand-in for the maker's version-control engine as the drive uses it: the scan of local changes
// against the loaded tree, the out-of-date calculation against a changeset's tree, the update that
// writes the server's files and reports conflicts, the pending changes and the checkin that makes
// a new changeset on the main branch, and the watcher of new local changes. The work is done on
// disk against the stand-in store (StandInServer). Paths inside a workspace are "/dir/file".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Commands;
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Update;
using Codice.CM.Common;
using Codice.CM.Common.Mount;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Update.Partial;
using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.DataStore.Configuration;
using Codice.CM.WorkspaceServer.Tree;
using Codice.LogWrapper;
using StandInServer;

namespace Codice.Client.Commands
{
    /// <summary>
    /// Compares the workspace folder with the loaded tree: a file whose write time and size match
    /// its loaded stamp is unchanged; otherwise its content hash decides. A deleted and an added
    /// file with the same content (and, if asked, the same extension) make a move. The folder
    /// ".plastic" (a regular workspace's metadata) is left out.
    /// </summary>
    internal static class LocalChangesScanner
    {
        internal static List<ChangeInfo> Scan(
            WorkspaceMetadata metadata,
            MovedMatchingOptions options,
            out Dictionary<string, RevisionInfo> diskFiles)
        {
            diskFiles = new Dictionary<string, RevisionInfo>();
            List<ChangeInfo> added = new List<ChangeInfo>();
            List<ChangeInfo> result = new List<ChangeInfo>();
            string root = metadata.Workspace.ClientPath;

            foreach (string file in GetFiles(root))
            {
                string path = WorkspacePath.ClientToCM(file, root);
                FileInfo info = new FileInfo(file);

                metadata.Revisions.TryGetValue(path, out RevisionInfo loaded);
                metadata.LocalInfos.TryGetValue(path, out FileLocalInfo localInfo);

                string hash = loaded != null && localInfo != null &&
                    localInfo.Size == info.Length && localInfo.UtcTimeStamp == info.LastWriteTimeUtc
                    ? loaded.Hash
                    : StandInRepositories.ComputeHash(file);

                RevisionInfo revInfo = RevisionInfo.ForFile(hash, info.Length);
                revInfo.UtcTimeStamp = info.LastWriteTimeUtc;
                diskFiles[path] = revInfo;

                if (loaded == null)
                    added.Add(new ChangeInfo { ChangeType = ChangeTypes.Added, Path = path, Hash = hash });
                else if (loaded.Hash != hash)
                    result.Add(new ChangeInfo { ChangeType = ChangeTypes.Changed, Path = path, Hash = hash });
            }

            foreach (KeyValuePair<string, RevisionInfo> loaded in metadata.Revisions)
            {
                if (diskFiles.ContainsKey(loaded.Key))
                    continue;

                ChangeInfo move = added.Find(a => a.Hash == loaded.Value.Hash &&
                    (options == null || !options.bBinMatchingOnlySameExtension ||
                     Path.GetExtension(a.Path) == Path.GetExtension(loaded.Key)));

                if (move == null)
                {
                    result.Add(new ChangeInfo { ChangeType = ChangeTypes.Deleted, Path = loaded.Key });
                    continue;
                }

                move.ChangeType = ChangeTypes.Moved;
                move.SrcPath = loaded.Key;
                added.Remove(move);
                result.Add(move);
            }

            result.AddRange(added);
            result.Sort((x, y) => string.CompareOrdinal(x.Path, y.Path));
            return result;
        }

        static IEnumerable<string> GetFiles(string dir)
        {
            if (!Directory.Exists(dir))
                yield break;

            foreach (string file in Directory.GetFiles(dir))
                yield return file;

            foreach (string subdir in Directory.GetDirectories(dir))
            {
                if (Path.GetFileName(subdir) == VCS_METADATA_DIR ||
                    new DirectoryInfo(subdir).LinkTarget != null)
                    continue;

                foreach (string file in GetFiles(subdir))
                    yield return file;
            }
        }

        internal const string VCS_METADATA_DIR = ".plastic";
    }

    public static class DefaultMovedMatchingOptions
    {
        public static MovedMatchingOptions Build()
        {
            return new MovedMatchingOptions
            {
                AllowedChangesPerUnit = 0.2,
                bTxtMatchingOnlySameExtension = true,
                bBinMatchingOnlySameExtension = true,
                bIgnoreEolAndWhitespaces = true
            };
        }
    }

    public static class CalculateLocalChangesInvolvedInUpdate
    {
        public static List<ChangeInfo> Calculate(
            List<ChangeInfo> changes, OutOfDateCalculator.InvolvedChangedItems involvedChangedItems)
        {
            return changes.Where(c => involvedChangedItems.Paths.Contains(c.Path) ||
                (c.SrcPath != null && involvedChangedItems.Paths.Contains(c.SrcPath))).ToList();
        }
    }

    public class OutOfDateCalculatorOptions
    {
    }

    public static class GetOutOfDateCalculatorOptions
    {
        public static OutOfDateCalculatorOptions ForWorkspace(WorkspaceInfo wkInfo)
        {
            return new OutOfDateCalculatorOptions();
        }
    }

    public static class PartialUpdateCmdImpl
    {
        /// <summary>
        /// The whole tree ("/") when the full-update flag is set; otherwise none.
        /// </summary>
        public static List<string> CalculateFullyCheckedDirsBasedOnWkMode(WorkspaceInfo wkInfo)
        {
            return FullUpdateFlagStorage.IsEnabled(wkInfo) ? new List<string> { "/" } : new List<string>();
        }
    }

    public static class ChangesetTreeSolver
    {
        public static GameUITreeContent GetTreeForMount(
            WorkspaceInfo wkInfo, MountPointId mountPointId, RepositoryInfo repInfo, int changesetId)
        {
            StandInRepositories.Repository repository = RepositoryServer.GetRepository(repInfo.GetRepSpec());

            return new GameUITreeContent
            {
                Tree = TreePaths.BuildTree(StandInRepositories.ReadTree(repository, changesetId), changesetId)
            };
        }
    }

    public class OutOfDateCalculator
    {
        public class InvolvedChangedItems
        {
            internal readonly HashSet<string> Paths = new HashSet<string>();
        }

        /// <summary>
        /// A three-way compare. A path with no local change is out of date where the server's
        /// file differs from the local one (new server files only inside the fully checked
        /// directories). A locally changed path whose server file differs from the change's base
        /// is a conflict, unless both sides hold the same content.
        /// </summary>
        public static OutOfDateItems CalculateOutOfDateItems(
            string wkPath,
            RepositorySpec repSpec,
            TreeNode localTree,
            TreeNode serverTree,
            WorkspaceTreeChangedNode changedTree,
            List<string> fullyCheckedDirs,
            List<ErrorMessage> errorMessages,
            InvolvedChangedItems involvedChangedItems,
            OutOfDateCalculatorOptions options,
            StringComparison pathComparison,
            IComparer<string> pathSorter)
        {
            Dictionary<string, RevisionInfo> local = TreePaths.GetFiles(localTree);
            Dictionary<string, RevisionInfo> server = TreePaths.GetFiles(serverTree);
            Dictionary<string, WorkspaceTreeChangedNode> changed = TreePaths.GetChanged(changedTree);

            OutOfDateItems result = new OutOfDateItems(serverTree.RevInfo.ChangesetId);

            foreach (string path in local.Keys.Union(server.Keys).Union(changed.Keys).OrderBy(p => p, pathSorter))
            {
                local.TryGetValue(path, out RevisionInfo localRev);
                server.TryGetValue(path, out RevisionInfo serverRev);

                if (changed.TryGetValue(path, out WorkspaceTreeChangedNode change))
                {
                    if (serverRev?.Hash == change.RevInfo?.Hash)
                        continue;

                    if (serverRev?.Hash == localRev?.Hash)
                    {
                        if (serverRev != null)
                            result.Items.Add(new OutOfDateItem(path, serverRev));
                        continue;
                    }

                    result.Conflicts.Add(new FileConflict(path, serverRev));
                    involvedChangedItems.Paths.Add(path);
                    continue;
                }

                if (localRev?.Hash == serverRev?.Hash)
                    continue;

                if (localRev == null &&
                    !fullyCheckedDirs.Any(dir => dir == "/" || path.StartsWith(dir + "/", pathComparison)))
                    continue;

                result.Items.Add(new OutOfDateItem(path, serverRev));
            }

            return result;
        }
    }

    public enum DependenciesOperation { Auto }

    public class ApplyLocalChangesOptions
    {
        public bool bIncludeDependencies;
        public bool bIgnoreFailedCOs;
        public DependenciesOperation Operation;
        public ChangeTypes TypesToApply;
        public MovedMatchingOptions MatchingOptions;
    }

    public class ApplyLocalChangesResult
    {
        public List<ItemError> IgnoredErrors = new List<ItemError>();
    }

    /// <summary>
    /// Makes the local changes of the kinds asked for, under the given paths, the workspace's
    /// pending changes.
    /// </summary>
    public class ApplyLocalChangesCmdImpl
    {
        public ApplyLocalChangesCmdImpl(WorkspaceInfo wkInfo, object progress)
        {
            mWkInfo = wkInfo;
        }

        public ApplyLocalChangesResult ApplyLocalChanges(List<string> paths, ApplyLocalChangesOptions options)
        {
            WorkspaceMetadata metadata = WorkspaceMetadata.Load(mWkInfo);

            List<ChangeInfo> changes = LocalChangesScanner.Scan(
                metadata, options.MatchingOptions, out Dictionary<string, RevisionInfo> diskFiles);

            metadata.Pending = changes.Where(c =>
                (c.ChangeType & options.TypesToApply) != 0 &&
                paths.Any(p => PathHelper.IsContainedOn(
                    Path.Combine(mWkInfo.ClientPath, c.Path.TrimStart('/')), p))).ToList();
            metadata.Save();

            return new ApplyLocalChangesResult();
        }

        readonly WorkspaceInfo mWkInfo;
    }
}

namespace Codice.CM.WorkspaceServer.Tree.GameUI
{
    public static class ApplyWorkspaceLocalChanges
    {
        public class ResultForGluon
        {
            public WorkspaceTreeNode LocalTree;
            public object ChangedTree;
            public List<ChangeInfo> AppliedChanges;
        }

        /// <summary>
        /// The local tree and the changed tree as the disk is now; nothing is saved. A moved
        /// file shows as its source deleted and its destination moved in.
        /// </summary>
        public static ResultForGluon ApplyInMemoryForGluon(WorkspaceInfo wkInfo, MovedMatchingOptions options)
        {
            WorkspaceMetadata metadata = WorkspaceMetadata.Load(wkInfo);

            List<ChangeInfo> changes = LocalChangesScanner.Scan(
                metadata, options, out Dictionary<string, RevisionInfo> diskFiles);

            WorkspaceTreeChangedNode changedTree = new WorkspaceTreeChangedNode { Name = string.Empty };

            foreach (ChangeInfo change in changes)
            {
                diskFiles.TryGetValue(change.Path, out RevisionInfo localRev);
                metadata.Revisions.TryGetValue(change.Path, out RevisionInfo baseRev);

                AddChangedNode(changedTree, change.Path, change.ChangeType, baseRev, localRev);

                if (change.SrcPath != null)
                    AddChangedNode(changedTree, change.SrcPath, ChangeTypes.Deleted,
                        metadata.Revisions[change.SrcPath], null);
            }

            return new ResultForGluon
            {
                LocalTree = TreePaths.BuildTree(metadata.RepSpec, diskFiles, metadata.LocalInfos),
                ChangedTree = changedTree,
                AppliedChanges = changes
            };
        }

        /// <summary>
        /// Makes the given changes pending for real.
        /// </summary>
        public static void ApplyForGluon(
            WorkspaceInfo wkInfo, List<ChangeInfo> changes, MovedMatchingOptions options,
            out List<ItemError> errors)
        {
            WorkspaceMetadata metadata = WorkspaceMetadata.Load(wkInfo);

            foreach (ChangeInfo change in changes)
            {
                metadata.Pending.RemoveAll(p => p.Path == change.Path);
                metadata.Pending.Add(change);
            }

            metadata.Save();
            errors = new List<ItemError>();
        }

        static void AddChangedNode(
            WorkspaceTreeChangedNode root, string path, ChangeTypes status,
            RevisionInfo baseRev, RevisionInfo localRev)
        {
            WorkspaceTreeChangedNode node = root;

            foreach (string name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                WorkspaceTreeChangedNode child = node.Children?.Find(c => c.Name == name);
                if (child == null)
                {
                    child = new WorkspaceTreeChangedNode { Name = name };
                    node.AddChild(child);
                }
                node = child;
            }

            node.Status = status;
            node.RevInfo = baseRev;
            node.SetAsReplaced(localRev);
        }
    }
}

namespace Codice.CM.Common.Update.Partial
{
    public class OutOfDateItem
    {
        public readonly string Path;
        /// <summary>The server's revision; null when the server deleted the file.</summary>
        public readonly RevisionInfo RevInfo;

        public OutOfDateItem(string path, RevisionInfo revInfo)
        {
            Path = path;
            RevInfo = revInfo;
        }
    }

    public class FileConflict
    {
        public readonly string Path;
        public readonly RevisionInfo ServerRevInfo;

        public FileConflict(string path, RevisionInfo serverRevInfo)
        {
            Path = path;
            ServerRevInfo = serverRevInfo;
        }
    }

    public class OutOfDateItemsByMount
    {
        public MountPointId MountPointId;
        public long ChangesetId;
        public List<OutOfDateItem> Items;
    }

    public class OutOfDateItems
    {
        internal readonly List<OutOfDateItem> Items = new List<OutOfDateItem>();
        internal readonly List<FileConflict> Conflicts = new List<FileConflict>();

        public OutOfDateItems(long changesetId)
        {
            mChangesetId = changesetId;
        }

        public bool HasOutOfDateItems()
        {
            return Items.Count > 0 || Conflicts.Count > 0;
        }

        public List<OutOfDateItemsByMount> GetOutOfDateItemsByMountList(IComparer<string> pathSorter)
        {
            return new List<OutOfDateItemsByMount>
            {
                new OutOfDateItemsByMount
                {
                    MountPointId = MountPointId.WORKSPACE_ROOT,
                    ChangesetId = mChangesetId,
                    Items = Items.OrderBy(i => i.Path, pathSorter).ToList()
                }
            };
        }

        public List<FileConflict> GetFileConflicts()
        {
            return Conflicts;
        }

        /// <summary>
        /// Leaves out the item with that id (its path) from the update.
        /// </summary>
        public void RemoveChanged(MountPointId mountPointId, object itemId)
        {
            Items.RemoveAll(i => i.Path == (string)itemId);
            Conflicts.RemoveAll(c => c.Path == (string)itemId);
        }

        readonly long mChangesetId;
    }
}

namespace Codice.Client.Common.GameUI
{
    public class GameUITreeContent
    {
        public TreeNode Tree;
    }

    public static class ConvertConfigurationTreeNode
    {
        public static TreeNode ToTreeNode(WorkspaceTreeNode tree)
        {
            return TreePaths.BuildTree(
                TreePaths.GetFiles(tree).ToDictionary(f => f.Key, f => f.Value.RevInfo), -1);
        }
    }
}

namespace Codice.Client.BaseCommands
{
    public class UpdateProgress
    {
        public List<ErrorMessage> ErrorMessages = new List<ErrorMessage>();
        public long DownloadedSize;
        public long SizeToDownload;
        public int DownloadedFiles;
        public int FilesToDownload;
        public string CurrentFile;
        public long CurrentSize;
    }

    public static class SafeDirectoryDeleteRecursive
    {
        /// <summary>
        /// Deletes the folder and all in it; a failure is only logged.
        /// </summary>
        public static void Delete(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("SafeDirectoryDeleteRecursive").ErrorFormat(
                    "Cannot delete '{0}': {1}", path, ex.Message);
            }
        }
    }
}

namespace Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime
{
    public class ProgressData
    {
        public readonly DateTime StartTime;

        public ProgressData(DateTime startTime)
        {
            StartTime = startTime;
        }
    }
}

namespace Codice.Client.BaseCommands.Merge
{
    public enum MergeContributorType { Cli }

    public interface IToolLauncher
    {
        bool Launch(string tool, string args, string fileExtensions);
    }

    /// <summary>
    /// The file conflicts that a merge tool solved in this update.
    /// </summary>
    public class MergeSolvedFileConflicts
    {
        internal readonly List<string> Paths = new List<string>();
    }
}

namespace Codice.Client.GameUI.Update
{
    public interface IUpdateDownloader
    {
        void Download(RevisionInfo revInfo, string fullPath);
    }

    public static class BuildUpdateDownloader
    {
        public static IUpdateDownloader ForWorkspace(
            WorkspaceInfo wkInfo, Codice.Client.Commands.IWorkspaceTreeHandler treeHandler, UpdateProgress progress)
        {
            return new StoreDownloader(
                RepositoryServer.GetRepository(WorkspaceMetadata.Load(wkInfo).RepSpec), progress);
        }

        class StoreDownloader : IUpdateDownloader
        {
            internal StoreDownloader(StandInRepositories.Repository repository, UpdateProgress progress)
            {
                mRepository = repository;
                mProgress = progress;
            }

            public void Download(RevisionInfo revInfo, string fullPath)
            {
                mProgress.CurrentFile = fullPath;
                mProgress.CurrentSize = revInfo.Size;

                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                string tmpPath = fullPath + ".download";
                File.WriteAllBytes(tmpPath, StandInRepositories.ReadContent(mRepository, revInfo.Hash));
                File.Move(tmpPath, fullPath, true);

                mProgress.DownloadedFiles++;
                mProgress.DownloadedSize += revInfo.Size;
            }

            readonly StandInRepositories.Repository mRepository;
            readonly UpdateProgress mProgress;
        }
    }

    /// <summary>
    /// Writes the server's files and deletes the ones it removed (and folders left empty), then
    /// loads the changeset. A conflict goes to the merge tool; when the tool is not launched the
    /// local file is kept and the conflict is reported as an error.
    /// </summary>
    public class OutOfDateUpdate
    {
        public OutOfDateUpdate(
            WorkspaceInfo wkInfo, IUpdateDownloader downloader, object downloadFilter,
            UpdateProgress progress, MergeSolvedFileConflicts solvedConflicts, IToolLauncher toolLauncher)
        {
            mWkInfo = wkInfo;
            mDownloader = downloader;
            mProgress = progress;
            mSolvedConflicts = solvedConflicts;
            mToolLauncher = toolLauncher;
        }

        public void Run(
            List<OutOfDateItemsByMount> itemsByMount, List<FileConflict> conflicts,
            MergeContributorType contributorType)
        {
            WorkspaceMetadata metadata = WorkspaceMetadata.Load(mWkInfo);

            foreach (OutOfDateItemsByMount mount in itemsByMount)
            {
                foreach (OutOfDateItem item in mount.Items.Where(i => i.RevInfo != null))
                {
                    mProgress.FilesToDownload++;
                    mProgress.SizeToDownload += item.RevInfo.Size;
                }

                foreach (OutOfDateItem item in mount.Items)
                {
                    string fullPath = GetFullPath(item.Path);

                    try
                    {
                        UpdateItem(metadata, item, fullPath);
                    }
                    catch (Exception ex)
                    {
                        mProgress.ErrorMessages.Add(new ErrorMessage(fullPath, ex.Message));
                    }
                }

                metadata.LoadedChangeset = mount.ChangesetId;
            }

            foreach (FileConflict conflict in conflicts)
            {
                string fullPath = GetFullPath(conflict.Path);

                if (mToolLauncher.Launch(MERGE_TOOL, string.Format("-d=\"{0}\"", fullPath), Path.GetExtension(fullPath)))
                {
                    mSolvedConflicts.Paths.Add(conflict.Path);
                    continue;
                }

                mProgress.ErrorMessages.Add(new ErrorMessage(fullPath,
                    "The file was changed both here and on the server. The local version is kept; " +
                    "merge the changes by hand."));
            }

            metadata.Save();
        }

        void UpdateItem(WorkspaceMetadata metadata, OutOfDateItem item, string fullPath)
        {
            if (item.RevInfo == null)
            {
                if (File.Exists(fullPath))
                    File.Delete(fullPath);

                metadata.RemoveLoaded(item.Path);
                DeleteEmptyParents(Path.GetDirectoryName(fullPath));
                return;
            }

            if (!File.Exists(fullPath) || StandInRepositories.ComputeHash(fullPath) != item.RevInfo.Hash)
                mDownloader.Download(item.RevInfo, fullPath);

            metadata.SetLoaded(item.Path, item.RevInfo, fullPath);
        }

        void DeleteEmptyParents(string dir)
        {
            while (dir != null && !PathHelper.IsSamePath(dir, mWkInfo.ClientPath) &&
                   Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any())
            {
                Directory.Delete(dir);
                dir = Path.GetDirectoryName(dir);
            }
        }

        string GetFullPath(string path)
        {
            return Path.Combine(mWkInfo.ClientPath, path.TrimStart('/'));
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IUpdateDownloader mDownloader;
        readonly UpdateProgress mProgress;
        readonly MergeSolvedFileConflicts mSolvedConflicts;
        readonly IToolLauncher mToolLauncher;

        const string MERGE_TOOL = "mergetool";
    }
}

namespace Codice.Client.GameUI.Checkin
{
    /// <summary>
    /// How far a checkin is: the contents to upload and those uploaded so far.
    /// </summary>
    public class CheckinProgress
    {
        public long TotalSize;
        public long UploadedSize;
        public int TotalFiles;
        public int UploadedFiles;
        public string CurrentFile;
    }

    /// <summary>
    /// Checks the pending changes in as a new changeset on the main branch, built on its head. A
    /// change whose server file is no longer the one it was based on is refused as out of date
    /// (and kept pending); if both hold the same content it is taken as done.
    /// </summary>
    public class CheckinOperation
    {
        public CheckinOperation(WorkspaceInfo wkInfo, CheckinProgress progress, bool bKeepLock, bool bIsGluon)
        {
            mWkInfo = wkInfo;
            mProgress = progress ?? new CheckinProgress();
        }

        public void Checkin(
            string[] paths, string comment, bool bKeepCheckedOut, bool bRecurse,
            out string finalComment, out List<ItemError> itemErrors)
        {
            finalComment = comment;

            WorkspaceMetadata metadata = WorkspaceMetadata.Load(mWkInfo);
            StandInRepositories.Repository repository = RepositoryServer.GetRepository(metadata.RepSpec);

            List<ChangeInfo> changes = metadata.Pending.Where(c => paths.Any(
                p => PathHelper.IsContainedOn(GetFullPath(c.Path), p))).ToList();

            List<FileInfo> contents = changes.Where(c => c.ChangeType != ChangeTypes.Deleted)
                .Select(c => new FileInfo(GetFullPath(c.Path))).Where(f => f.Exists).ToList();
            mProgress.TotalFiles = contents.Count;
            mProgress.TotalSize = contents.Sum(f => f.Length);

            for (int attempt = 0; ; attempt++)
            {
                mProgress.UploadedFiles = 0;
                mProgress.UploadedSize = 0;
                long head = StandInRepositories.GetMainBranch(repository).Changeset;
                Dictionary<string, RevisionInfo> tree = StandInRepositories.ReadTree(repository, head);
                Dictionary<string, FileLocalInfo> checkedIn = new Dictionary<string, FileLocalInfo>();
                List<string> removed = new List<string>();
                itemErrors = new List<ItemError>();

                foreach (ChangeInfo change in changes)
                {
                    try
                    {
                        ApplyChange(repository, metadata, change, tree, checkedIn, removed);
                    }
                    catch (Exception ex)
                    {
                        itemErrors.Add(new ItemError(GetFullPath(change.Path), ex));
                    }
                }

                long newChangeset = head;

                if (!IsSameTree(tree, StandInRepositories.ReadTree(repository, head)))
                {
                    newChangeset = StandInRepositories.Checkin(repository, head, tree,
                        UserInfo.Get().GetCurrentUserName() ?? string.Empty, comment);

                    if (newChangeset == -1 && attempt < 3)
                        continue;

                    if (newChangeset == -1)
                        throw new CmException("OUT_OF_DATE", "The main branch changed during the checkin.");
                }

                foreach (KeyValuePair<string, FileLocalInfo> file in checkedIn)
                {
                    metadata.Revisions[file.Key] = RevisionInfo.ForFile(file.Value.Hash, file.Value.Size);
                    metadata.LocalInfos[file.Key] = file.Value;
                }

                removed.ForEach(metadata.RemoveLoaded);

                if (metadata.LoadedChangeset == head)
                    metadata.LoadedChangeset = newChangeset;

                HashSet<string> failed = new HashSet<string>(itemErrors.Select(e => e.Path));
                metadata.Pending = metadata.Pending.Where(c => failed.Contains(GetFullPath(c.Path))).ToList();
                metadata.Save();
                return;
            }
        }

        void ApplyChange(
            StandInRepositories.Repository repository, WorkspaceMetadata metadata, ChangeInfo change,
            Dictionary<string, RevisionInfo> tree, Dictionary<string, FileLocalInfo> checkedIn,
            List<string> removed)
        {
            if (change.ChangeType == ChangeTypes.Deleted || change.ChangeType == ChangeTypes.Moved)
            {
                string path = change.SrcPath ?? change.Path;
                metadata.Revisions.TryGetValue(path, out RevisionInfo baseRev);
                tree.TryGetValue(path, out RevisionInfo serverRev);

                if (serverRev != null && serverRev.Hash != baseRev?.Hash)
                    throw new CmException("OUT_OF_DATE", string.Format(
                        "'{0}' was changed on the server; it is not deleted there.", path));

                tree.Remove(path);
                removed.Add(path);

                if (change.ChangeType == ChangeTypes.Deleted)
                    return;
            }

            string fullPath = GetFullPath(change.Path);
            FileInfo info = new FileInfo(fullPath);
            mProgress.CurrentFile = fullPath;
            DateTime writeTime = info.LastWriteTimeUtc;
            string hash = StandInRepositories.ComputeHash(fullPath);

            tree.TryGetValue(change.Path, out RevisionInfo headRev);
            metadata.Revisions.TryGetValue(change.Path, out RevisionInfo loadedRev);

            if (headRev != null && headRev.Hash != hash &&
                (change.ChangeType != ChangeTypes.Changed || headRev.Hash != loadedRev?.Hash))
                throw new CmException("OUT_OF_DATE", string.Format(
                    "'{0}' was changed on the server since it was downloaded; update it first.", change.Path));

            StandInRepositories.WriteContent(repository, hash, fullPath);
            mProgress.UploadedFiles++;
            mProgress.UploadedSize += info.Length;
            tree[change.Path] = RevisionInfo.ForFile(hash, info.Length);
            checkedIn[change.Path] = new FileLocalInfo(writeTime, info.Length, hash);
        }

        static bool IsSameTree(Dictionary<string, RevisionInfo> tree, Dictionary<string, RevisionInfo> other)
        {
            return tree.Count == other.Count && tree.All(
                f => other.TryGetValue(f.Key, out RevisionInfo revInfo) && revInfo.Hash == f.Value.Hash);
        }

        string GetFullPath(string path)
        {
            return Path.Combine(mWkInfo.ClientPath, path.TrimStart('/'));
        }

        readonly WorkspaceInfo mWkInfo;
        readonly CheckinProgress mProgress;
    }
}

namespace Codice.Client.Commands.Tree
{
    public static class TreeRevisionInfoCacheFactory
    {
        public static TreeRevisionInfoCache Get()
        {
            return mCache;
        }

        static readonly TreeRevisionInfoCache mCache = new TreeRevisionInfoCache();
    }
}

namespace Codice.Client.Common.EventTracking
{
    /// <summary>
    /// Usage events go to the log only.
    /// </summary>
    public static class TrackFeatureUseEvent
    {
        public static void For(RepositorySpec repSpec, string eventName)
        {
            mLog.DebugFormat("Feature used on {0}: {1}", repSpec, eventName);
        }

        public static void For(string organization, string eventName)
        {
            mLog.DebugFormat("Feature used: {0} (organization: {1})", eventName, organization);
        }

        static readonly ILog mLog = LogManager.GetLogger("TrackFeatureUseEvent");
    }
}

namespace Codice.Client.Common.FsNodeReaders
{
    public class BuildWorkspacekIsRelevantNewChange
    {
        /// <summary>
        /// A change is relevant unless it is inside a regular workspace's metadata folder.
        /// </summary>
        internal Func<string, bool> Build(WorkspaceInfo wkInfo)
        {
            string separator = Path.DirectorySeparatorChar.ToString();
            string metadataDir = separator + LocalChangesScanner.VCS_METADATA_DIR;

            return path => !path.Contains(metadataDir + separator) && !path.EndsWith(metadataDir);
        }
    }

    /// <summary>
    /// Watches a workspace folder; Detected tells whether a relevant change happened since it was
    /// last asked.
    /// </summary>
    public class NewChangesInWk : IDisposable
    {
        public static NewChangesInWk Build(WorkspaceInfo wkInfo, BuildWorkspacekIsRelevantNewChange isRelevantBuilder)
        {
            return new NewChangesInWk(wkInfo.ClientPath, isRelevantBuilder.Build(wkInfo));
        }

        public bool Detected()
        {
            return Interlocked.Exchange(ref mDetected, 0) == 1;
        }

        public void Dispose()
        {
            mWatcher?.Dispose();
        }

        NewChangesInWk(string path, Func<string, bool> isRelevant)
        {
            mIsRelevant = isRelevant;

            try
            {
                mWatcher = new FileSystemWatcher(path) { IncludeSubdirectories = true };
                mWatcher.Created += OnChange;
                mWatcher.Changed += OnChange;
                mWatcher.Deleted += OnChange;
                mWatcher.Renamed += OnChange;
                mWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                mWatcher = null;
                mLog.WarnFormat("Cannot watch '{0}': {1}", path, ex.Message);
            }
        }

        void OnChange(object sender, FileSystemEventArgs e)
        {
            if (mIsRelevant(e.FullPath))
                Interlocked.Exchange(ref mDetected, 1);
        }

        readonly FileSystemWatcher mWatcher;
        readonly Func<string, bool> mIsRelevant;
        int mDetected;

        static readonly ILog mLog = LogManager.GetLogger("NewChangesInWk");
    }
}
