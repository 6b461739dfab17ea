// Stand-in for the maker's tree types: repository trees (TreeNode), workspace trees with the local
// file info (WorkspaceTreeNode), the changed trees of both kinds, and xlinks. A tree is a root
// directory named "" whose file nodes carry the revision (content hash and size).
using System;
using System.Collections.Generic;

using Codice.Client.Commands.WkTree;
using Codice.CM.Common;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common.Tree;

namespace Codice.CM.Common
{
    public enum RevisionType { File, Directory }

    public class RevisionInfo
    {
        public RevisionType Type;
        public string Hash;
        public long Size;
        public DateTime UtcTimeStamp;
        /// <summary>The changeset the tree was read at; set on a tree's root.</summary>
        public long ChangesetId = -1;

        public static RevisionInfo ForDirectory()
        {
            return new RevisionInfo { Type = RevisionType.Directory };
        }

        public static RevisionInfo ForFile(string hash, long size)
        {
            return new RevisionInfo { Type = RevisionType.File, Hash = hash, Size = size };
        }
    }
}

namespace Codice.CM.Common.Tree
{
    public class TreeNode
    {
        public string Name;
        public RevisionInfo RevInfo;
        public int ItemFSProtection;
        public List<TreeNode> Children;

        public bool HasChildren { get { return Children != null && Children.Count > 0; } }
        public int ChildrenCount { get { return Children == null ? 0 : Children.Count; } }

        public TreeNode(string name, RevisionInfo revInfo, int fsProtection)
        {
            Name = name;
            RevInfo = revInfo;
            ItemFSProtection = fsProtection;
        }

        public bool IsDirectory()
        {
            return RevInfo != null && RevInfo.Type == RevisionType.Directory;
        }

        public void AddChild(TreeNode child)
        {
            if (Children == null)
                Children = new List<TreeNode>();
            Children.Add(child);
        }
    }

    public class Xlink
    {
        public string RepositoryName;
    }

    public class XlinkTreeNode : TreeNode
    {
        public XlinkTreeNode(TreeNode node, Xlink xlink)
            : base(node.Name, node.RevInfo, node.ItemFSProtection)
        {
            Children = node.Children;
            mXlink = xlink;
        }

        public static bool IsXlinkNode(TreeNode node)
        {
            return node is XlinkTreeNode;
        }

        public static Xlink GetXlink(TreeNode node)
        {
            return ((XlinkTreeNode)node).mXlink;
        }

        readonly Xlink mXlink;
    }

    public class TreeChangedNode
    {
        public string Name;
        public RevisionInfo RevInfo;
        public ChangeTypes Status;
        public bool CheckedOut;
        public int ItemFSProtection;
        public int ReplacedFsProtection { get; private set; }
        public RevisionInfo ReplacedRevInfo { get; private set; }
        public ClientXlink Xlink;
        public List<TreeChangedNode> Children;

        public bool HasChildren { get { return Children != null && Children.Count > 0; } }
        public int ChildrenCount { get { return Children == null ? 0 : Children.Count; } }

        public TreeChangedNode(string name, RevisionInfo revInfo, ChangeTypes status)
        {
            Name = name;
            RevInfo = revInfo;
            Status = status;
        }

        public void SetAsReplacedFsProtection(int fsProtection) { ReplacedFsProtection = fsProtection; }

        public void SetAsReplaced(RevisionInfo revInfo) { ReplacedRevInfo = revInfo; }

        public void AddChildWithoutChecks(TreeChangedNode child)
        {
            if (Children == null)
                Children = new List<TreeChangedNode>();
            Children.Add(child);
        }
    }

    /// <summary>
    /// Turns trees into maps from workspace-relative paths ("/dir/file") to their file nodes and
    /// back; directories are implied by the paths.
    /// </summary>
    public static class TreePaths
    {
        public static string Combine(string parent, string name)
        {
            return parent == "/" ? "/" + name : parent + "/" + name;
        }

        public static Dictionary<string, RevisionInfo> GetFiles(TreeNode root)
        {
            Dictionary<string, RevisionInfo> result = new Dictionary<string, RevisionInfo>();
            if (root != null)
                AddFiles(root, "/", result);
            return result;
        }

        public static TreeNode BuildTree(IDictionary<string, RevisionInfo> files, long changesetId)
        {
            RevisionInfo rootRevInfo = RevisionInfo.ForDirectory();
            rootRevInfo.ChangesetId = changesetId;
            TreeNode root = new TreeNode(string.Empty, rootRevInfo, 0);

            Dictionary<string, TreeNode> dirs = new Dictionary<string, TreeNode> { { "/", root } };
            foreach (KeyValuePair<string, RevisionInfo> file in files)
            {
                TreeNode parent = GetDirectory(GetParent(file.Key), dirs,
                    (name, dir) => { TreeNode node = new TreeNode(name, RevisionInfo.ForDirectory(), 0); dir.AddChild(node); return node; });
                parent.AddChild(new TreeNode(GetName(file.Key), file.Value, 0));
            }

            return root;
        }

        public static Dictionary<string, WorkspaceTreeNode> GetFiles(WorkspaceTreeNode root)
        {
            Dictionary<string, WorkspaceTreeNode> result = new Dictionary<string, WorkspaceTreeNode>();
            if (root != null)
                AddFiles(root, "/", result);
            return result;
        }

        public static WorkspaceTreeNode BuildTree(
            RepositorySpec repSpec, IDictionary<string, RevisionInfo> files,
            IDictionary<string, FileLocalInfo> localInfos)
        {
            WorkspaceTreeNode root = new WorkspaceTreeNode(
                repSpec, RevisionInfo.ForDirectory(), null, string.Empty, 0, WorkspaceTreeNode.NO_FILE_INDEX);

            Dictionary<string, WorkspaceTreeNode> dirs = new Dictionary<string, WorkspaceTreeNode> { { "/", root } };
            foreach (KeyValuePair<string, RevisionInfo> file in files)
            {
                WorkspaceTreeNode parent = GetDirectory(GetParent(file.Key), dirs, (name, dir) =>
                {
                    WorkspaceTreeNode node = new WorkspaceTreeNode(
                        repSpec, RevisionInfo.ForDirectory(), null, name, 0, WorkspaceTreeNode.NO_FILE_INDEX);
                    WorkspaceTreeNode.Dir.AddChild(dir, node);
                    return node;
                });

                localInfos.TryGetValue(file.Key, out FileLocalInfo localInfo);
                WorkspaceTreeNode.Dir.AddChild(parent, new WorkspaceTreeNode(
                    repSpec, file.Value, localInfo, GetName(file.Key), 0, WorkspaceTreeNode.NO_FILE_INDEX));
            }

            return root;
        }

        /// <summary>
        /// The changed nodes that carry a status, by path.
        /// </summary>
        public static Dictionary<string, WorkspaceTreeChangedNode> GetChanged(WorkspaceTreeChangedNode root)
        {
            Dictionary<string, WorkspaceTreeChangedNode> result = new Dictionary<string, WorkspaceTreeChangedNode>();
            if (root != null)
                AddChanged(root, "/", result);
            return result;
        }

        public static string GetParent(string path)
        {
            int index = path.LastIndexOf('/');
            return index <= 0 ? "/" : path.Substring(0, index);
        }

        public static string GetName(string path)
        {
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        static T GetDirectory<T>(string path, Dictionary<string, T> dirs, Func<string, T, T> create)
        {
            if (dirs.TryGetValue(path, out T result))
                return result;

            result = create(GetName(path), GetDirectory(GetParent(path), dirs, create));
            dirs[path] = result;
            return result;
        }

        static void AddFiles(TreeNode node, string path, Dictionary<string, RevisionInfo> result)
        {
            if (!node.IsDirectory())
            {
                result[path] = node.RevInfo;
                return;
            }

            if (node.HasChildren)
                foreach (TreeNode child in node.Children)
                    AddFiles(child, Combine(path, child.Name), result);
        }

        static void AddFiles(WorkspaceTreeNode node, string path, Dictionary<string, WorkspaceTreeNode> result)
        {
            if (node.RevInfo != null && node.RevInfo.Type == RevisionType.File)
            {
                result[path] = node;
                return;
            }

            if (node.HasChildren)
                foreach (WorkspaceTreeNode child in node.Children)
                    AddFiles(child, Combine(path, child.Name), result);
        }

        static void AddChanged(
            WorkspaceTreeChangedNode node, string path, Dictionary<string, WorkspaceTreeChangedNode> result)
        {
            if (node.Status != ChangeTypes.None)
                result[path] = node;

            if (node.HasChildren)
                foreach (WorkspaceTreeChangedNode child in node.Children)
                    AddChanged(child, Combine(path, child.Name), result);
        }
    }
}

namespace Codice.Client.Commands.WkTree
{
    public class FileLocalInfo
    {
        public readonly DateTime UtcTimeStamp;
        public readonly long Size;
        public readonly string Hash;

        public FileLocalInfo(DateTime utcTimeStamp, long size, string hash)
        {
            UtcTimeStamp = utcTimeStamp;
            Size = size;
            Hash = hash;
        }
    }

    public class WorkspaceTreeNode
    {
        public const int NO_FILE_INDEX = -1;

        public RepositorySpec RepSpec;
        public RevisionInfo RevInfo;
        public FileLocalInfo LocalInfo;
        public string Name;
        public int ItemFsProtection;
        public List<WorkspaceTreeNode> Children;

        public bool HasChildren { get { return Children != null && Children.Count > 0; } }
        public int ChildrenCount { get { return Children == null ? 0 : Children.Count; } }

        public WorkspaceTreeNode(
            RepositorySpec repSpec, RevisionInfo revInfo, FileLocalInfo localInfo,
            string name, int fsProtection, int fileIndex)
        {
            RepSpec = repSpec;
            RevInfo = revInfo;
            LocalInfo = localInfo;
            Name = name;
            ItemFsProtection = fsProtection;
        }

        public void InitChildrenWithKnownSize(int size)
        {
            Children = new List<WorkspaceTreeNode>(size);
        }

        public static class Dir
        {
            public static void AddChild(WorkspaceTreeNode parent, WorkspaceTreeNode child)
            {
                if (parent.Children == null)
                    parent.Children = new List<WorkspaceTreeNode>();
                parent.Children.Add(child);
            }
        }
    }

    public class WorkspaceTreeChangedNode
    {
        public string Name;
        public RevisionInfo RevInfo;
        public ChangeTypes Status;
        public bool CheckedOut;
        public int ItemFSProtection;
        public int ReplacedFsProtection { get; private set; }
        public RevisionInfo ReplacedRevInfo { get; private set; }
        public Xlink Xlink;
        public List<WorkspaceTreeChangedNode> Children;

        public bool HasChildren { get { return Children != null && Children.Count > 0; } }

        public void SetAsReplacedFsProtection(int fsProtection) { ReplacedFsProtection = fsProtection; }

        public void SetAsReplaced(RevisionInfo revInfo) { ReplacedRevInfo = revInfo; }

        public void InitChildrenWithKnownSize(int size)
        {
            Children = new List<WorkspaceTreeChangedNode>(size);
        }

        public void AddChild(WorkspaceTreeChangedNode child)
        {
            if (Children == null)
                Children = new List<WorkspaceTreeChangedNode>();
            Children.Add(child);
        }
    }
}

namespace Codice.Client.Commands.Xlinks
{
    public class XlinkWorkspaceTreeNode : WorkspaceTreeNode
    {
        public XlinkWorkspaceTreeNode(
            RepositorySpec repSpec, RevisionInfo revInfo, FileLocalInfo localInfo,
            string name, int fsProtection, ClientXlink xlink, int fileIndex)
            : base(repSpec, revInfo, localInfo, name, fsProtection, fileIndex)
        {
            mXlink = xlink;
        }

        public static bool IsXlinkWkNode(WorkspaceTreeNode node)
        {
            return node is XlinkWorkspaceTreeNode;
        }

        public static Xlink GetXlink(WorkspaceTreeNode node)
        {
            return ((XlinkWorkspaceTreeNode)node).mXlink;
        }

        readonly ClientXlink mXlink;
    }
}

namespace Codice.Client.Common.Xlinks
{
    /// <summary>
    /// An xlink with the repository it points to resolved on the server of its parent.
    /// </summary>
    public class ClientXlink : Xlink
    {
        public RepositorySpec RepSpec;
    }

    public interface IXlinkResolver
    {
        ClientXlink ConvertXlinkToClientXlink(Xlink xlink, RepositorySpec parentRepSpec);
    }

    public class XlinkResolver : IXlinkResolver
    {
        public static IXlinkResolver Get()
        {
            return mInstance;
        }

        public ClientXlink ConvertXlinkToClientXlink(Xlink xlink, RepositorySpec parentRepSpec)
        {
            return new ClientXlink
            {
                RepositoryName = xlink.RepositoryName,
                RepSpec = new RepositorySpec { Name = xlink.RepositoryName, Server = parentRepSpec.Server }
            };
        }

        static readonly XlinkResolver mInstance = new XlinkResolver();
    }
}

namespace Codice.Client.Common.WkTree
{
    public static class WorkspaceNodeOperations
    {
        public static WorkspaceTreeNode GetChild(WorkspaceTreeNode parent, string name)
        {
            if (!parent.HasChildren)
                return null;

            return parent.Children.Find(child => child.Name == name);
        }
    }
}
