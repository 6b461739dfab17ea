/*
 * Tracks which tree nodes have been collapsed, so any node not recorded counts as expanded. Node
 * identity comes from the comparer passed in, such as the branch GUID comparer. Each read and
 * write locks the set, so calls from several threads do not interleave.
 */
using System.Collections.Generic;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches
{
    public class ExpandedNodesCache
    {
        public ExpandedNodesCache(IEqualityComparer<IPlasticTreeNode> equalityComaprer)
        {
            mCollapsedNodes = new HashSet<IPlasticTreeNode>(equalityComaprer);
        }

        public bool IsNodeExpanded(IPlasticTreeNode node)
        {
            lock (mCollapsedNodes)
            {
                return !mCollapsedNodes.Contains(node);
            }
        }

        public void ExpandNode(IPlasticTreeNode node)
        {
            lock(mCollapsedNodes)
            {
                mCollapsedNodes.Remove(node);
            }
        }

        public void CollapseNode(IPlasticTreeNode node)
        {
            lock (mCollapsedNodes)
            {
                mCollapsedNodes.Add(node);
            }
        }

        readonly HashSet<IPlasticTreeNode> mCollapsedNodes;
    }
}
