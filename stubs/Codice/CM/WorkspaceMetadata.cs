// Stand-in for the maker's Codice.CM.WorkspaceServer library, the workspace side of the
// version-control engine: the workspaces file's writes, workspace files, selector files, the
// workspace content files (loaded tree and changed tree), the flags and the metadata of a drive
// workspace in its metadata folder:
//   selector    the selector text: repository "name@server", path "/", smartbranch "/main"
//   wktree      the loaded tree: "changeset TAB id", "repository TAB name@server", then a line a
//               file: "file TAB path TAB hash TAB size TAB local write time (UTC ticks) TAB
//               local size"
//   wkchanges   the pending changes: "kind TAB path TAB source path (moves)"
//   gameui, fullupdate   present when the workspace is partial / when its whole tree is checked
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.Common.Tree;
using Codice.CM.WorkspaceServer.Tree;

namespace Codice.CM.WorkspaceServer
{
    public static partial class WorkspaceConfigFile
    {
        /// <summary>
        /// The metadata folder of a workspace; its prefix is client.conf's
        /// clouddrivewkconfigdir, ".plastic" while that is unset.
        /// </summary>
        public static string GetPlasticWkConfigPath(WorkspaceInfo wkInfo)
        {
            string prefix = ClientConfig.Get().GetClientConfigData().CloudDriveWkConfigDir;

            return GetMetadataFolderPathForWorkspace(
                wkInfo, string.IsNullOrEmpty(prefix) ? ".plastic" : prefix, mMetadataBaseDir);
        }
    }

    public class WorkspaceContent
    {
        public long LoadedChangesetId;
        public WorkspaceTreeNode WkTree;
        public TreeChangedNode ChgTree;
    }

    /// <summary>
    /// Keeps other processes out of a workspace's tree files while they are written or read.
    /// </summary>
    public class WorkspaceTreeMultiProcessLock
    {
        public WorkspaceTreeMultiProcessLock(WorkspaceInfo wkInfo, string lockFilePath)
        {
            mLockFilePath = lockFilePath;
        }

        internal IDisposable Acquire()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(mLockFilePath));
            DateTime limit = DateTime.UtcNow.AddSeconds(30);

            while (true)
            {
                try
                {
                    return new FileStream(mLockFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose);
                }
                catch (IOException) when (DateTime.UtcNow < limit)
                {
                    Thread.Sleep(50);
                }
            }
        }

        readonly string mLockFilePath;
    }

    public partial class WorkspaceDataStore
    {
        public static WorkspaceInfo ReadWorkspaceInfoFromFile(string file, string wkPath)
        {
            string[] fields = File.ReadAllText(file).Trim().Split('\t');
            return new WorkspaceInfo(fields[0], wkPath, Guid.Parse(fields[1]));
        }

        /// <summary>
        /// A workspace file holds one line: name TAB id.
        /// </summary>
        public static void WriteWorkspaceInfoToFile(WorkspaceInfo wkInfo, string file)
        {
            File.WriteAllText(file, wkInfo.Name + "\t" + wkInfo.Id + Environment.NewLine);
        }

        public static string ReadSelectorFromFile(string file)
        {
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public static void WriteSelectorToFile(string selector, string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, selector + Environment.NewLine);
        }

        public List<WorkspaceInfo> GetWorkspacesForOtherAppConfig(string file)
        {
            return ReadWorkspaces(file);
        }

        public void SaveWorkspacesForOtherAppConfig(List<WorkspaceInfo> wkInfos, string file)
        {
            WriteWorkspaces(wkInfos, file);
        }

        public FileStamp SaveWorkspaceContent(
            WorkspaceInfo wkInfo, string treeFile, string changedTreeFile,
            string tmpTreeFile, string tmpChangedTreeFile, long loadedChangesetId,
            WorkspaceTreeNode tree, TreeChangedNode changedTree,
            LocalItemIdSequencer sequencer, bool bKeepLocalIds,
            WorkspaceTreeMultiProcessLock lockFile)
        {
            using (lockFile.Acquire())
            {
                WriteContent(tmpTreeFile, tree.RepSpec, loadedChangesetId, TreePaths.GetFiles(tree));
                WriteChanges(tmpChangedTreeFile, GetChanges(changedTree));

                File.Move(tmpTreeFile, treeFile, true);
                File.Move(tmpChangedTreeFile, changedTreeFile, true);
            }

            return new FileStamp(treeFile);
        }

        public WorkspaceContent GetWorkspaceContent(
            WorkspaceInfo wkInfo, string treeFile, string changedTreeFile,
            LocalItemIdSequencer sequencer, TreeRevisionInfoCache cache,
            WorkspaceTreeMultiProcessLock lockFile)
        {
            using (lockFile.Acquire())
            {
                WorkspaceContent result = new WorkspaceContent();

                ReadContent(treeFile, out RepositorySpec repSpec, out result.LoadedChangesetId,
                    out Dictionary<string, RevisionInfo> revisions,
                    out Dictionary<string, FileLocalInfo> localInfos);

                result.WkTree = TreePaths.BuildTree(repSpec, revisions, localInfos);
                result.ChgTree = BuildChangedTree(ReadChanges(changedTreeFile));
                return result;
            }
        }

        internal void AddWorkspace(WorkspaceInfo wkInfo)
        {
            List<WorkspaceInfo> workspaces = GetWorkspaces();
            workspaces.RemoveAll(w => w.Id == wkInfo.Id);
            workspaces.Add(wkInfo);
            WriteWorkspaces(workspaces, WorkspacesFile.GetPath());
        }

        internal void RemoveWorkspace(WorkspaceInfo wkInfo)
        {
            List<WorkspaceInfo> workspaces = GetWorkspaces();
            workspaces.RemoveAll(w => w.Id == wkInfo.Id);
            WriteWorkspaces(workspaces, WorkspacesFile.GetPath());
        }

        internal static void WriteContent(
            string file, RepositorySpec repSpec, long loadedChangesetId,
            Dictionary<string, WorkspaceTreeNode> files)
        {
            List<string> lines = new List<string>
            {
                "changeset\t" + loadedChangesetId,
                "repository\t" + repSpec
            };

            foreach (KeyValuePair<string, WorkspaceTreeNode> item in files.OrderBy(f => f.Key, StringComparer.Ordinal))
            {
                FileLocalInfo localInfo = item.Value.LocalInfo;
                lines.Add(string.Join("\t", "file", item.Key, item.Value.RevInfo.Hash,
                    item.Value.RevInfo.Size,
                    localInfo == null ? 0 : localInfo.UtcTimeStamp.Ticks,
                    localInfo == null ? -1 : localInfo.Size));
            }

            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, lines);
        }

        internal static void ReadContent(
            string file, out RepositorySpec repSpec, out long loadedChangesetId,
            out Dictionary<string, RevisionInfo> revisions,
            out Dictionary<string, FileLocalInfo> localInfos)
        {
            repSpec = null;
            loadedChangesetId = -1;
            revisions = new Dictionary<string, RevisionInfo>();
            localInfos = new Dictionary<string, FileLocalInfo>();

            if (!File.Exists(file))
                return;

            foreach (string line in File.ReadAllLines(file))
            {
                string[] fields = line.Split('\t');

                if (fields[0] == "changeset")
                    loadedChangesetId = long.Parse(fields[1], CultureInfo.InvariantCulture);
                else if (fields[0] == "repository")
                    repSpec = new SpecGenerator().GenRepositorySpec(false, fields[1], null);
                else if (fields[0] == "file" && fields.Length >= 6)
                {
                    RevisionInfo revInfo = RevisionInfo.ForFile(fields[2], long.Parse(fields[3]));
                    revisions[fields[1]] = revInfo;
                    localInfos[fields[1]] = new FileLocalInfo(
                        new DateTime(long.Parse(fields[4]), DateTimeKind.Utc), long.Parse(fields[5]), revInfo.Hash);
                }
            }
        }

        internal static void WriteChanges(string file, List<ChangeInfo> changes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, changes.Select(
                c => string.Join("\t", c.ChangeType, c.Path, c.SrcPath ?? string.Empty)));
        }

        internal static List<ChangeInfo> ReadChanges(string file)
        {
            List<ChangeInfo> result = new List<ChangeInfo>();

            if (!File.Exists(file))
                return result;

            foreach (string line in File.ReadAllLines(file))
            {
                string[] fields = line.Split('\t');
                if (fields.Length < 2 || !Enum.TryParse(fields[0], out ChangeTypes type))
                    continue;

                result.Add(new ChangeInfo
                {
                    ChangeType = type,
                    Path = fields[1],
                    SrcPath = fields.Length > 2 && fields[2].Length > 0 ? fields[2] : null
                });
            }

            return result;
        }

        static List<ChangeInfo> GetChanges(TreeChangedNode root)
        {
            List<ChangeInfo> result = new List<ChangeInfo>();
            if (root != null)
                AddChanges(root, "/", result);
            return result;
        }

        static void AddChanges(TreeChangedNode node, string path, List<ChangeInfo> result)
        {
            if (node.Status != ChangeTypes.None)
                result.Add(new ChangeInfo { ChangeType = node.Status, Path = path });

            if (node.HasChildren)
                foreach (TreeChangedNode child in node.Children)
                    AddChanges(child, TreePaths.Combine(path, child.Name), result);
        }

        static TreeChangedNode BuildChangedTree(List<ChangeInfo> changes)
        {
            if (changes.Count == 0)
                return null;

            TreeChangedNode root = new TreeChangedNode(string.Empty, RevisionInfo.ForDirectory(), ChangeTypes.None);

            foreach (ChangeInfo change in changes)
            {
                TreeChangedNode node = root;

                foreach (string name in change.Path.Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    TreeChangedNode child = node.Children?.Find(c => c.Name == name);
                    if (child == null)
                    {
                        child = new TreeChangedNode(name, null, ChangeTypes.None);
                        node.AddChildWithoutChecks(child);
                    }
                    node = child;
                }

                node.Status = change.ChangeType;
            }

            return root;
        }

        static void WriteWorkspaces(List<WorkspaceInfo> workspaces, string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, workspaces.Select(w => string.Join("\t", w.Name, w.ClientPath, w.Id)));
        }
    }

    /// <summary>
    /// The metadata of one drive workspace (see the top of this file), loaded and saved whole.
    /// </summary>
    internal class WorkspaceMetadata
    {
        internal readonly WorkspaceInfo Workspace;
        internal long LoadedChangeset;
        internal RepositorySpec RepSpec;
        internal Dictionary<string, RevisionInfo> Revisions;
        internal Dictionary<string, FileLocalInfo> LocalInfos;
        internal List<ChangeInfo> Pending;

        internal static string GetFile(WorkspaceInfo wkInfo, string name)
        {
            return Path.Combine(WorkspaceConfigFile.GetPlasticWkConfigPath(wkInfo), name);
        }

        internal static WorkspaceMetadata Load(WorkspaceInfo wkInfo)
        {
            WorkspaceMetadata result = new WorkspaceMetadata(wkInfo);

            WorkspaceDataStore.ReadContent(GetFile(wkInfo, TREE_FILE),
                out RepositorySpec repSpec, out result.LoadedChangeset,
                out result.Revisions, out result.LocalInfos);

            result.RepSpec = GetSelectorRepSpec(wkInfo) ?? repSpec;
            result.Pending = WorkspaceDataStore.ReadChanges(GetFile(wkInfo, CHANGES_FILE));
            return result;
        }

        internal static RepositorySpec GetSelectorRepSpec(WorkspaceInfo wkInfo)
        {
            WorkspaceSelector selector = SelectorManager.ParseSelector(
                WorkspaceDataStore.ReadSelectorFromFile(GetFile(wkInfo, SELECTOR_FILE)));

            if (selector == null || selector.Selectors.Length == 0)
                return null;

            return new SpecGenerator().GenRepositorySpec(false, selector.Selectors[0].name, null);
        }

        /// <summary>
        /// The branch the selector's first rule names, or null for none.
        /// </summary>
        internal static string GetSelectorBranchName(WorkspaceInfo wkInfo)
        {
            WorkspaceSelector selector = SelectorManager.ParseSelector(
                WorkspaceDataStore.ReadSelectorFromFile(GetFile(wkInfo, SELECTOR_FILE)));

            if (selector == null || selector.Selectors.Length == 0 || selector.Selectors[0].items == null)
                return null;

            return Array.Find(selector.Selectors[0].items, i => i.branch != null)?.branch.name;
        }

        internal WorkspaceTreeNode GetTree()
        {
            return TreePaths.BuildTree(RepSpec, Revisions, LocalInfos);
        }

        internal void Save()
        {
            string treeFile = GetFile(Workspace, TREE_FILE);

            WorkspaceDataStore.WriteContent(treeFile + ".tmp", RepSpec, LoadedChangeset,
                TreePaths.GetFiles(GetTree()));
            File.Move(treeFile + ".tmp", treeFile, true);

            WorkspaceDataStore.WriteChanges(GetFile(Workspace, CHANGES_FILE), Pending);
        }

        internal void SetLoaded(string path, RevisionInfo revInfo, string fullPath)
        {
            FileInfo file = new FileInfo(fullPath);
            Revisions[path] = revInfo;
            LocalInfos[path] = new FileLocalInfo(file.LastWriteTimeUtc, file.Length, revInfo.Hash);
        }

        internal void RemoveLoaded(string path)
        {
            Revisions.Remove(path);
            LocalInfos.Remove(path);
        }

        WorkspaceMetadata(WorkspaceInfo wkInfo)
        {
            Workspace = wkInfo;
        }

        internal const string SELECTOR_FILE = "selector";
        internal const string TREE_FILE = "wktree";
        internal const string CHANGES_FILE = "wkchanges";
        internal const string GAMEUI_FILE = "gameui";
        internal const string FULL_UPDATE_FILE = "fullupdate";
    }
}

namespace Codice.CM.WorkspaceServer.Tree
{
    public class LocalItemIdSequencer
    {
    }

    public class TreeRevisionInfoCache
    {
    }
}

namespace Codice.CM.WorkspaceServer.DataStore.Configuration
{
    /// <summary>
    /// The full-update flag: a file whose presence says the whole tree is checked.
    /// </summary>
    public static class FullUpdateFlagStorage
    {
        public static void Enable(WorkspaceInfo wkInfo)
        {
            Enable(WorkspaceMetadata.GetFile(wkInfo, WorkspaceMetadata.FULL_UPDATE_FILE), wkInfo.ClientPath);
        }

        public static void Disable(WorkspaceInfo wkInfo)
        {
            Disable(WorkspaceMetadata.GetFile(wkInfo, WorkspaceMetadata.FULL_UPDATE_FILE), wkInfo.ClientPath);
        }

        public static bool IsEnabled(WorkspaceInfo wkInfo)
        {
            return IsEnabled(WorkspaceMetadata.GetFile(wkInfo, WorkspaceMetadata.FULL_UPDATE_FILE));
        }

        public static void Enable(string flagFilePath, string wkPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(flagFilePath));
            File.WriteAllText(flagFilePath, wkPath);
        }

        public static void Disable(string flagFilePath, string wkPath)
        {
            if (File.Exists(flagFilePath))
                File.Delete(flagFilePath);
        }

        public static bool IsEnabled(string flagFilePath)
        {
            return File.Exists(flagFilePath);
        }
    }
}
