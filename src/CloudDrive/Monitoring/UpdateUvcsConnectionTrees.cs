/*
 * Converts a monitored workspace's trees between the tree types used in memory and the ones kept
 * by the workspace data store, and saves or loads them through that store. WriteTrees converts the
 * workspace tree while holding a reader lock on the Cloud Drive workspace, whose own tree node is
 * handed to the converter. It also converts the changed tree, writes the full-update flag file
 * from the workspace type, and saves both trees under the monitored workspace's tree lock file,
 * returning the stamp of the saved file. ReadTrees reverses this and rebuilds the workspace type
 * from the stored changeset id and the flag file. IsLocallyChanged compares a stamp from either
 * method with the tree file's current stamp.
 */
using System.Text;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Workspaces;
using Codice.Client.Commands;
using Codice.Client.Commands.Tree;
using Codice.Client.Common;
using Codice.Client.Common.Xlinks;
using Codice.Client.Commands.WkTree;
using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.DataStore.Configuration;
using Codice.CM.WorkspaceServer.Tree;

namespace CloudDrive.Monitoring
{
    internal static class UpdateUvcsConnectionTrees
    {
        /// <summary>
        /// Saves the trees for the given Vcs Monitoring workspace.
        /// </summary>
        /// <param name="repSpec">The repository specification.</param>
        /// <param name="loadedChangesetId">The loaded changeset (only used for changeset workspaces).</param>
        /// <param name="workspaceType">The type of Vcs Monitoring workspace.</param>
        /// <param name="workspaceTree">The tree.</param>
        /// <param name="changedTree">The changed tree.</param>
        /// <param name="uvcsWkInfo">The Vcs Monitoring workspace information.</param>
        /// <param name="driveWkInfo">The Cloud Drive workspace information.</param>
        /// <returns>The <see cref="FileStamp"/> of the saved tree file.</returns>
        internal static FileStamp WriteTrees(
            RepositorySpec repSpec,
            int loadedChangesetId,
            UvcsConnectionWorkspaceType workspaceType,
            TreeNode workspaceTree,
            WorkspaceTreeChangedNode changedTree,
            WorkspaceInfo uvcsWkInfo,
            WorkspaceInfo driveWkInfo)
        {
            // With no workspace tree nothing is written, not even the flag file, and the caller
            // gets a null stamp instead of one to compare later.
            if (workspaceTree == null)
            {
                return null;
            }

            /// Get the workspace tree node
            IWorkspaceTreeHandler driveWorkspaceTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();
            // The lock covers only reading the drive's internal node and the conversion that uses
            // it, and the finally block releases it even if the conversion throws.
            driveWorkspaceTreeHandler.AcquireReaderLock(driveWkInfo);
            WorkspaceTreeNode workspaceTreeNode;
            try
            {
                WorkspaceTreeNode driveWorkspaceTreeNode = driveWorkspaceTreeHandler.UnsafeGetInternalWorkspaceTreeNode(
                    driveWkInfo, driveWkInfo.ClientPath);

                workspaceTreeNode =
                    ConvertVcsWorkspaceTrees.FromTreeNodeToWorkspaceTreeNode.Convert(
                        repSpec, workspaceTree, driveWorkspaceTreeNode, XlinkResolver.Get());
            }
            finally
            {
                driveWorkspaceTreeHandler.ReleaseReaderLock(driveWkInfo);
            }

            // Converting the changed tree does not use the drive's node, so it runs after the
            // reader lock is released.
            TreeChangedNode treeChangedNode =
                ConvertVcsWorkspaceTrees.FromWorkspaceTreeChangedNodeToTreeChangedNode.Convert(
                    repSpec, changedTree, XlinkResolver.Get());

            // This is built from the same lock file path that ReadTrees uses, so saving and
            // loading this workspace's trees go through one lock file.
            WorkspaceTreeMultiProcessLock lockFile = new WorkspaceTreeMultiProcessLock(uvcsWkInfo,
                VcsWorkspaceFiles.GetTreeLockFilePath(uvcsWkInfo.ClientPath));

            /// Handle FullUpdateFlagStorage
            string fullUpdateFlagPath = VcsWorkspaceFiles.GetFullUpdateFlagFilePath(uvcsWkInfo.ClientPath);

            // Only FullyChecked enables the flag, while Changeset and EmptyBranch disable it.
            // GetWorkspaceType reads the flag back to tell EmptyBranch from FullyChecked whenever
            // no changeset id was stored.
            if (workspaceType == UvcsConnectionWorkspaceType.FullyChecked)
            {
                FullUpdateFlagStorage.Enable(fullUpdateFlagPath, uvcsWkInfo.ClientPath);
            }
            else
            {
                FullUpdateFlagStorage.Disable(fullUpdateFlagPath, uvcsWkInfo.ClientPath);
            }

            // The real changeset id is stored only for Changeset workspaces and every other type
            // stores the -5 marker. For example, FullyChecked with loadedChangesetId 12 stores -5
            // and enables the flag, so ReadTrees reports FullyChecked again.
            return WorkspaceDataStore.Get().SaveWorkspaceContent(
                uvcsWkInfo,
                VcsWorkspaceFiles.GetWorkspaceTreeFilePath(uvcsWkInfo.ClientPath),
                VcsWorkspaceFiles.GetChangedTreeFilePath(uvcsWkInfo.ClientPath),
                VcsWorkspaceFiles.GetTmpFile(uvcsWkInfo.ClientPath),
                VcsWorkspaceFiles.GetTmpFile(uvcsWkInfo.ClientPath),
                workspaceType == UvcsConnectionWorkspaceType.Changeset ? loadedChangesetId : UNASSIGNED_CHANGESET_ID,
                workspaceTreeNode,
                treeChangedNode,
                new LocalItemIdSequencer(),
                false,
                lockFile);
        }

        /// <summary>
        /// Returns whether the Vcs Monitoring workspace is locally changed or not.
        /// </summary>
        /// <param name="treeFileStamp">The last <see cref="FileStamp"/> known for the workspace tree file.</param>
        /// <param name="uvcsWorkspacePath">The workspace path.</param>
        /// <returns>True if the file timestamp is different to the one received; false otherwise.</returns>
        internal static bool IsLocallyChanged(FileStamp treeFileStamp, string uvcsWorkspacePath)
        {
            // A fresh stamp is taken from the tree file on every call, and any difference from the
            // one passed in counts as a local change.
            return !treeFileStamp.Equals(new FileStamp(VcsWorkspaceFiles.GetWorkspaceTreeFilePath(uvcsWorkspacePath)));
        }

        /// <summary>
        /// Reads the trees of the given Vcs Monitoring workspace.
        /// </summary>
        /// <param name="uvcsWorkspacePath">The workspace path.</param>
        /// <returns>The <see cref="TreesInfo"/> data.</returns>
        internal static TreesInfo ReadTrees(string uvcsWorkspacePath)
        {
            string workspaceTreeFilePath = VcsWorkspaceFiles.GetWorkspaceTreeFilePath(uvcsWorkspacePath);
            
            // The workspace info is read from the monitored workspace's own file and is then used
            // to build the lock file and to ask the store for the content.
            WorkspaceInfo uvcsWkInfo = VcsWorkspaces.ReadVcsWorkspace(uvcsWorkspacePath);

            WorkspaceTreeMultiProcessLock lockFile = new WorkspaceTreeMultiProcessLock(uvcsWkInfo,
                VcsWorkspaceFiles.GetTreeLockFilePath(uvcsWorkspacePath));

            Codice.CM.WorkspaceServer.WorkspaceContent workspaceContent =
                WorkspaceDataStore.Get().GetWorkspaceContent(
                    uvcsWkInfo,
                    workspaceTreeFilePath,
                    VcsWorkspaceFiles.GetChangedTreeFilePath(uvcsWkInfo.ClientPath),
                    new LocalItemIdSequencer(),
                    TreeRevisionInfoCacheFactory.Get(),
                    lockFile);

            // The stored id is narrowed to int, and the -5 marker keeps its value, so
            // GetWorkspaceType can still recognise it.
            int loadedChangesetId = (int)workspaceContent.LoadedChangesetId;

            // The repository info is resolved from the spec held in the loaded tree, not from a
            // value passed in by the caller.
            RepositoryInfo rootRepInfo = RepositorySpecResolverProvider.Get().GetRepInfo(workspaceContent.WkTree.RepSpec);

            TreeNode workspaceTree = ConvertVcsWorkspaceTrees.FromWorkspaceTreeNodeToTreeNode.Convert(
                workspaceContent.WkTree);

            WorkspaceTreeChangedNode changedTree =
                ConvertVcsWorkspaceTrees.FromTreeChangedNodeToWorkspaceTreeChangedNode.Convert(workspaceContent.ChgTree);

            // The stamp is taken after the content has been read, so it describes the tree file as
            // it is when the result is built.
            return new TreesInfo(
                rootRepInfo,
                loadedChangesetId,
                GetWorkspaceType(loadedChangesetId, uvcsWkInfo.ClientPath),
                workspaceTree,
                changedTree,
                new FileStamp(workspaceTreeFilePath)
            );
        }

        private static UvcsConnectionWorkspaceType GetWorkspaceType(int loadedChangesetId, string vcsWkPath)
        {
            // Any stored id other than -5 means a Changeset workspace, whatever the flag file
            // says.
            if (loadedChangesetId != UNASSIGNED_CHANGESET_ID)
            {
                return UvcsConnectionWorkspaceType.Changeset;
            }

            // If the id is -5, the flag file decides: enabled gives FullyChecked and disabled
            // gives EmptyBranch.
            return !FullUpdateFlagStorage.IsEnabled(VcsWorkspaceFiles.GetFullUpdateFlagFilePath(vcsWkPath))
                ? UvcsConnectionWorkspaceType.EmptyBranch
                : UvcsConnectionWorkspaceType.FullyChecked;
        }

        /// <summary>
        /// The int changeset id is widened to long when it is compared with this marker.
        /// </summary>
        private const long UNASSIGNED_CHANGESET_ID = -5;

        internal record TreesInfo(
            RepositoryInfo RootRepInfo,
            int LoadedChangesetId,
            UvcsConnectionWorkspaceType WorkspaceType,
            TreeNode workspaceTree,
            WorkspaceTreeChangedNode ChangedTree,
            FileStamp TreeFileStamp
        );
    }
}
