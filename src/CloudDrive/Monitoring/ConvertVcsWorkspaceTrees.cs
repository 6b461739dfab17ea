/*
 * Rebuilds a tree of one node type as a tree of another, in four directions: TreeNode and
 * WorkspaceTreeNode, each into the other, and TreeChangedNode and WorkspaceTreeChangedNode, each
 * into the other. Each converter recurses depth first and copies node fields, keeping the same
 * shape and child order. When converting toward TreeChangedNode or from TreeNode, xlink nodes are
 * resolved through IXlinkResolver. The repository spec they resolve to is passed down to their
 * descendants, so every subtree carries the repository it belongs to. The TreeNode to
 * WorkspaceTreeNode direction also walks an existing drive workspace tree alongside, matching
 * children by name, so unchanged files keep their current local info.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Commands.WkTree;
using Codice.Client.Commands.Xlinks;
using Codice.Client.Common;
using Codice.Client.Common.WkTree;
using Codice.Client.Common.Xlinks;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

using Xlink=Codice.CM.Common.Tree.Xlink;
using WkTreeConstants=Codice.Client.Commands.WkTree.WorkspaceTreeNode;
using XlinkTreeNode=Codice.CM.Common.Tree.XlinkTreeNode;

namespace CloudDrive.Monitoring
{
    internal static class ConvertVcsWorkspaceTrees
    {
        internal static class FromTreeNodeToWorkspaceTreeNode
        {
            /// <summary>
            /// driveWkTree may be null; then no node below finds a drive match, and every file gets
            /// local info built from its revision.
            /// </summary>
            internal static WorkspaceTreeNode Convert(
                RepositorySpec repSpec,
                TreeNode tree,
                WorkspaceTreeNode driveWkTree,
                IXlinkResolver xlinkResolver)
            {
                return ConvertTree(
                    repSpec, tree,
                    driveWkTree, xlinkResolver);
            }

            static WorkspaceTreeNode ConvertTree(
                RepositorySpec repSpec,
                TreeNode tree,
                WorkspaceTreeNode driveWkTree,
                IXlinkResolver xlinkResolver)
            {
                WorkspaceTreeNode result;

                if (XlinkTreeNode.IsXlinkNode(tree))
                {
                    ClientXlink xlinkResolved = xlinkResolver.ConvertXlinkToClientXlink(
                        XlinkTreeNode.GetXlink(tree),
                        repSpec);

                    // repSpec is a local parameter, so the resolved spec applies only to this
                    // xlink node and its descendants, while siblings keep the caller's spec.
                    repSpec = xlinkResolved.RepSpec;

                    result = ConvertXlinkNode(repSpec, tree, xlinkResolved);
                } else
                    result = ConvertNode(repSpec, tree, driveWkTree);

                if (!tree.HasChildren)
                    return result;

                // Children are counted before allocating, so the child list is sized once.
                result.InitChildrenWithKnownSize(tree.ChildrenCount);

                // The finder looks up children of the drive node matching this tree node, keeping
                // both trees aligned level by level.
                WorkspaceTreeChildFinder cache = new WorkspaceTreeChildFinder(driveWkTree);

                foreach (TreeNode child in tree.Children)
                {
                    // A child name missing from the drive tree yields null, so that whole subtree
                    // is converted without reusing any local info.
                    WorkspaceTreeNode workspaceTreeChild = ConvertTree(
                        repSpec,
                        child,
                        cache.GetChild(child.Name),
                        xlinkResolver);

                    WorkspaceTreeNode.Dir.AddChild(
                        result, workspaceTreeChild);
                }

                return result;
            }

            static WorkspaceTreeNode ConvertNode(
                RepositorySpec repSpec,
                TreeNode node,
                WorkspaceTreeNode driveWkNode)
            {
                return new WorkspaceTreeNode(repSpec, node.RevInfo,
                    GetLocalInfo(node, driveWkNode),
                    node.Name, node.ItemFSProtection,
                    WkTreeConstants.NO_FILE_INDEX);
            }

            static WorkspaceTreeNode ConvertXlinkNode(
                RepositorySpec repSpec,
                TreeNode node,
                ClientXlink xlink)
            {
                // Unlike ConvertNode, an xlink node gets no local info and carries the resolved
                // ClientXlink instead.
                return new XlinkWorkspaceTreeNode(repSpec, node.RevInfo,
                    null,
                    node.Name, node.ItemFSProtection,
                    xlink,
                    WkTreeConstants.NO_FILE_INDEX);
            }

            /// <summary>
            /// Directories and nodes without revision info get null. A file whose hash equals the
            /// drive node's hash reuses driveWkNode.LocalInfo. Any other file gets local info built
            /// from the revision's UTC timestamp, size and hash.
            /// </summary>
            static FileLocalInfo GetLocalInfo(
                TreeNode node,
                WorkspaceTreeNode driveWkNode)
            {
                if (node.IsDirectory() || node.RevInfo == null)
                    return null;

                if (driveWkNode != null &&
                    node.RevInfo.Hash == driveWkNode.RevInfo.Hash)
                    return driveWkNode.LocalInfo;

                return new FileLocalInfo(
                    node.RevInfo.UtcTimeStamp,
                    node.RevInfo.Size,
                    node.RevInfo.Hash);
            }

            /// <summary>
            /// Finds a child of one drive node by name. For a parent with more than 1000 children
            /// it builds a name dictionary once, up front. For example, 1001 children build one,
            /// while 1000 or fewer send each lookup to WorkspaceNodeOperations.GetChild.
            /// </summary>
            class WorkspaceTreeChildFinder
            {
                readonly WorkspaceTreeNode mParent;
                readonly Dictionary<string, WorkspaceTreeNode> mCache;

                internal WorkspaceTreeChildFinder(WorkspaceTreeNode parent)
                {
                    mParent = parent;

                    if (parent != null && parent.ChildrenCount > 1000)
                    {
                        mCache = BuildChildrenCache(parent);
                    }
                }

                internal WorkspaceTreeNode GetChild(string name)
                {
                // With no drive parent there is nothing to match, so every lookup returns null.
                if (mParent == null)
                        return null;

                if (mCache == null)
                        return WorkspaceNodeOperations.GetChild(mParent, name);

                // A name absent from the dictionary returns null, the same result as having no
                // match.
                if (mCache.TryGetValue(name, out WorkspaceTreeNode result))
                    return result;

                return null;
            }

                static Dictionary<string, WorkspaceTreeNode> BuildChildrenCache(
                    WorkspaceTreeNode parent)
                {
                    // Name matching follows PathHelper's path comparer, not plain ordinal
                    // equality.
                    Dictionary<string, WorkspaceTreeNode> result =
                        new Dictionary<string, WorkspaceTreeNode>(
                            parent.ChildrenCount, PathHelper.GetPathComparer());

                    foreach (WorkspaceTreeNode node in parent.Children)
                    {
                        // The indexer is used, so a repeated name overwrites the earlier entry
                        // instead of throwing, and the last child with that name wins.
                        result[node.Name] = node;
                    }

                    return result;
                }
            }
        }

        internal static class FromWorkspaceTreeNodeToTreeNode
        {
            internal static TreeNode Convert(WorkspaceTreeNode tree)
            {
                // The root always gets an empty name, whatever its own name is, while every child
                // keeps its own name.
                return ConvertTree(tree, string.Empty);
            }

            static TreeNode ConvertTree(
                WorkspaceTreeNode tree,
                string name)
            {
                TreeNode result = ConvertNode(tree, name);

                if (!tree.HasChildren)
                    return result;

                foreach (WorkspaceTreeNode child in tree.Children)
                {
                    TreeNode childTreeNode = ConvertTree(child, child.Name);
                    result.AddChild(childTreeNode);
                }

                return result;
            }

            static TreeNode ConvertNode(
                WorkspaceTreeNode node,
                string name)
            {
                TreeNode treeNode = new TreeNode(name,
                    node.RevInfo,
                    node.ItemFsProtection);

                // An xlink workspace node is wrapped in an XlinkTreeNode around the plain node,
                // keeping its xlink. Any other node is returned plain.
                if (!XlinkWorkspaceTreeNode.IsXlinkWkNode(node))
                    return treeNode;

                return new XlinkTreeNode(
                    treeNode, XlinkWorkspaceTreeNode.GetXlink(node));
            }
        }

        internal static class FromWorkspaceTreeChangedNodeToTreeChangedNode
        {
            internal static TreeChangedNode Convert(RepositorySpec repSpec,
                WorkspaceTreeChangedNode tree,
                IXlinkResolver xlinkResolver)
            {
                // A null tree gives null, so a missing change tree needs no check by the caller.
                if (tree == null)
                    return null;

                return ConvertTree(repSpec, tree, xlinkResolver);
            }

            static TreeChangedNode ConvertTree(RepositorySpec repSpec,
                WorkspaceTreeChangedNode tree,
                IXlinkResolver xlinkResolver)
            {
                TreeChangedNode result = new TreeChangedNode(
                    tree.Name, tree.RevInfo, tree.Status);

                result.CheckedOut = tree.CheckedOut;
                result.ItemFSProtection = tree.ItemFSProtection;
                // Replaced protection and replaced revision are copied through their setters, not
                // assigned as properties.
                result.SetAsReplacedFsProtection(tree.ReplacedFsProtection);
                result.SetAsReplaced(tree.ReplacedRevInfo);

                if (tree.Xlink != null)
                {
                    // The resolved xlink's repository spec replaces repSpec for this node's
                    // descendants only, as in the TreeNode direction.
                    result.Xlink = xlinkResolver.ConvertXlinkToClientXlink(
                        tree.Xlink, repSpec);

                    repSpec = result.Xlink.RepSpec;
                }

                if (!tree.HasChildren)
                    return result;

                foreach (WorkspaceTreeChangedNode child in tree.Children)
                {
                    TreeChangedNode childTreeChangedNode = ConvertTree(
                        repSpec, child, xlinkResolver);

                    // Children are appended in source order.
                    result.AddChildWithoutChecks(childTreeChangedNode);
                }

                return result;
            }
        }

        internal static class FromTreeChangedNodeToWorkspaceTreeChangedNode
        {
            internal static WorkspaceTreeChangedNode Convert(TreeChangedNode tree)
            {
                if (tree == null)
                    return null;

                return ConvertTree(tree);
            }

            static WorkspaceTreeChangedNode ConvertTree(TreeChangedNode tree)
            {
                // This direction needs no resolver or repository spec, because the xlink is
                // assigned as-is.
                WorkspaceTreeChangedNode result = new WorkspaceTreeChangedNode();

                result.Status = tree.Status;
                result.CheckedOut = tree.CheckedOut;
                result.Name = tree.Name;
                result.ItemFSProtection = tree.ItemFSProtection;
                result.SetAsReplacedFsProtection(tree.ReplacedFsProtection);
                result.RevInfo = tree.RevInfo;
                result.SetAsReplaced(tree.ReplacedRevInfo);
                result.Xlink = tree.Xlink;

                if (!tree.HasChildren)
                    return result;

                // The child list is sized from the known child count before the recursive copies
                // are added.
                result.InitChildrenWithKnownSize(tree.ChildrenCount);

                foreach (TreeChangedNode child in tree.Children)
                {
                    WorkspaceTreeChangedNode childTreeNode = ConvertTree(child);
                    result.AddChild(childTreeNode);
                }

                return result;
            }
        }
    }
}
