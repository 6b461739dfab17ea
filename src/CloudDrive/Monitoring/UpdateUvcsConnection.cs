/*
 * Keeps the connection between a drive repository and a regular workspace the same on the server
 * and in the drive folder, working from a snapshot of what the previous pass saw.
 * TryUpdateFromServer compares the server's connection with the snapshot and rewrites only the
 * changed workspace, selector and tree files. TryUpdateToServer uses file stamps to detect local
 * edits, re-reads all three files and saves the whole connection to the server. Both methods
 * return false with updated equal to current when there is nothing to do. Otherwise they return a
 * new snapshot holding fresh stamps, so the next pass does not mistake their own writes for local
 * edits.
 */
using System.IO;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Mount;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Workspaces;

namespace CloudDrive.Monitoring
{
    /// <summary>
    /// Keeps the regular workspace that a drive repository's connection names (its location,
    /// target and trees) the same on the server and in the drive folder, in both directions. A
    /// repository with no connection on the server has nothing to do.
    /// </summary>
    internal static class UpdateUvcsConnection
    {
        internal static bool TryUpdateFromServer(
            string server,
            RepId repId,
            UvcsConnectionSnapshot current,
            WorkspaceInfo driveWk,
            out UvcsConnectionSnapshot updated)
        {
            // Assigned first, so every false return hands back the unchanged snapshot.
            updated = current;

            UvcsConnectionInfo connection =
                CmConnection.Get().GetCloudWorkspaceHandler(server).GetUvcsConnection(repId);

            if (connection == null)
                return false;

            string uvcsWkPath = GetUvcsWorkspacePath(driveWk, connection.Path);
            WorkspaceInfo uvcsWkInfo = new WorkspaceInfo(connection.Name, uvcsWkPath, connection.Id);

            bool bLocationUpdated = UpdateUvcsConnectionLocation.IsUpdatedOnServer(
                connection.Name, connection.Path, current);
            bool bTargetUpdated = UpdateUvcsConnectionTarget.IsUpdatedOnServer(
                connection.TargetServer, connection.TargetRepId, connection.TargetId,
                connection.TargetType, current);
            // A moved workspace also needs its trees written in the new folder. A different
            // metadata changeset ID needs them rebuilt.
            bool bTreesUpdated = bLocationUpdated || current.MetadataId != connection.MetadataId;

            if (!bLocationUpdated && !bTargetUpdated && !bTreesUpdated)
                return false;

            // Each file is rewritten only when its part changed. Otherwise the stamp from the
            // previous snapshot is carried forward.
            FileStamp workspaceFileStamp = bLocationUpdated ?
                UpdateUvcsConnectionLocation.WriteWorkspaceInfo(uvcsWkInfo) :
                current.WorkspaceFileStamp;

            // Fetched whenever anything changed, because both the selector and the tree writers
            // need the target repository.
            RepositoryInfo targetRepInfo = CmConnection.Get()
                .GetRepositoryHandler(connection.TargetServer).GetRepositoryInfo(connection.TargetRepId);

            // The selector is also rewritten after a move, because the workspace now sits in a new
            // folder that has no selector yet.
            FileStamp selectorFileStamp = bTargetUpdated || bLocationUpdated ?
                UpdateUvcsConnectionTarget.WriteSelector(
                    targetRepInfo, connection.TargetId, connection.TargetType, uvcsWkPath) :
                current.SelectorFileStamp;

            FileStamp treeFileStamp = bTreesUpdated ?
                WriteTrees(connection, targetRepInfo, uvcsWkInfo, driveWk) :
                current.TreeFileStamp;

            // The full-update flag file is stamped fresh in each new snapshot.
            updated = new UvcsConnectionSnapshot(
                connection.Id, connection.Name, connection.Path, workspaceFileStamp,
                connection.TargetServer, connection.TargetRepId, connection.TargetId,
                connection.TargetType, selectorFileStamp, connection.MetadataId, treeFileStamp,
                new FileStamp(VcsWorkspaceFiles.GetFullUpdateFlagFilePath(uvcsWkPath)));
            return true;
        }

        internal static bool TryUpdateToServer(
            string server,
            RepId repId,
            UvcsConnectionSnapshot current,
            WorkspaceInfo driveWk,
            out UvcsConnectionSnapshot updated)
        {
            updated = current;

            // A null snapshot means no connection has been written locally, so there is nothing to
            // send.
            if (current == null)
                return false;

            string uvcsWkPath = GetUvcsWorkspacePath(driveWk, current.Path);

            // A change in any one of the three files is enough. After that, all three are read and
            // the whole connection is sent.
            if (!UpdateUvcsConnectionLocation.IsLocallyChanged(current.WorkspaceFileStamp, uvcsWkPath) &&
                !UpdateUvcsConnectionTarget.IsLocallyChanged(current.SelectorFileStamp, uvcsWkPath) &&
                !UpdateUvcsConnectionTrees.IsLocallyChanged(current.TreeFileStamp, uvcsWkPath))
                return false;

            UpdateUvcsConnectionLocation.LocationInfo location =
                UpdateUvcsConnectionLocation.ReadWorkspaceInfo(uvcsWkPath, driveWk.ClientPath);
            UpdateUvcsConnectionTarget.TargetInfo target =
                UpdateUvcsConnectionTarget.ReadSelector(uvcsWkPath);
            UpdateUvcsConnectionTrees.TreesInfo trees =
                UpdateUvcsConnectionTrees.ReadTrees(uvcsWkPath);

            // Only a workspace loaded at a changeset has a metadata ID to send. Any other
            // workspace type sends NO_METADATA.
            int metadataId = trees.WorkspaceType == UvcsConnectionWorkspaceType.Changeset ?
                trees.LoadedChangesetId : NO_METADATA;

            CmConnection.Get().GetCloudWorkspaceHandler(server).SaveUvcsConnection(
                repId,
                new UvcsConnectionInfo(
                    current.Id, location.Name, location.Path, target.RepInfo.Server,
                    target.RepInfo.Id, target.Id, target.Type, metadataId));

            updated = new UvcsConnectionSnapshot(
                current.Id, location.Name, location.Path, location.WkFileStamp,
                target.RepInfo.Server, target.RepInfo.Id, target.Id, target.Type,
                target.SelectorFileStamp, metadataId, trees.TreeFileStamp,
                new FileStamp(VcsWorkspaceFiles.GetFullUpdateFlagFilePath(uvcsWkPath)));
            return true;
        }

        /// <summary>
        /// Unregisters the connected workspace from the desktop client and removes its metadata
        /// folder and the drive workspace's snapshot; the files of the drive stay.
        /// </summary>
        internal static void DeleteUvcsConnectionMetadata(WorkspaceInfo driveWk)
        {
            // Cleanup runs only when a snapshot exists, but the snapshot store entry is deleted in
            // either case.
            UvcsConnectionSnapshot snapshot = UvcsConnectionSnapshot.Store.Read(driveWk);

            if (snapshot != null)
            {
                VcsWorkspaces.UnregisterVcsWorkspaceById(snapshot.Id);

                string metadataDir = VcsWorkspaceFiles.GetMetadataDirectory(
                    GetUvcsWorkspacePath(driveWk, snapshot.Path));

                if (Directory.Exists(metadataDir))
                    Directory.Delete(metadataDir, true);
            }

            UvcsConnectionSnapshot.Store.Delete(driveWk);
        }

        /// <summary>
        /// The connected workspace's tree is the target repository's tree at the connection's
        /// metadata changeset; with none it is an empty branch.
        /// </summary>
        static FileStamp WriteTrees(
            UvcsConnectionInfo connection,
            RepositoryInfo targetRepInfo,
            WorkspaceInfo uvcsWkInfo,
            WorkspaceInfo driveWk)
        {
            // NO_METADATA, which is -1, marks a connection with no changeset. It produces an empty
            // root directory tree of type EmptyBranch.
            bool bHasMetadata = connection.MetadataId != NO_METADATA;

            TreeNode tree = bHasMetadata ?
                ChangesetTreeSolver.GetTreeForMount(
                    driveWk, MountPointId.WORKSPACE_ROOT, targetRepInfo, connection.MetadataId).Tree :
                new TreeNode(string.Empty, RevisionInfo.ForDirectory(), 0);

            return UpdateUvcsConnectionTrees.WriteTrees(
                targetRepInfo.GetRepSpec(),
                connection.MetadataId,
                bHasMetadata ? UvcsConnectionWorkspaceType.Changeset : UvcsConnectionWorkspaceType.EmptyBranch,
                tree,
                null,
                uvcsWkInfo,
                driveWk);
        }

        static string GetUvcsWorkspacePath(WorkspaceInfo driveWk, string cmPath)
        {
            // The leading slashes are trimmed so Path.Combine does not treat the server path as
            // rooted and drop the drive folder. For example, "/docs/wk" under "C:\Drive\repo"
            // gives "C:\Drive\repo\docs\wk". GetFullPath then normalises separators and ".."
            // segments.
            return Path.GetFullPath(Path.Combine(driveWk.ClientPath, cmPath.TrimStart('/')));
        }

        const int NO_METADATA = -1;
    }
}
