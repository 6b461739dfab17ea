/*
 * Reconciles the local list of Cloud Drive workspaces with the workspace shares each cloud server
 * reports for the calling user, then drops workspaces whose server is no longer in the given set.
 * Update runs the per-server pass only for servers that are due, then runs the cleanup and finally
 * moves the workspace being opened to the front. Each per-server pass fetches the shares into a
 * dictionary keyed by repository id. Removal, relocation and creation all work from that
 * dictionary: matched entries are taken out of it, so only unmatched shares become new workspaces.
 * The driveWks list and the per-server timestamp dictionary belong to the caller and are changed
 * in place, and cancellation is checked between steps, ending the call with false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.CM.Common;
using Codice.CM.Common.Workspaces;
using Codice.CM.WorkspaceServer.DataStore.Configuration;
using Codice.Client.Commands;
using Codice.LogWrapper;

namespace CloudDrive.Monitoring
{
    internal static class UpdateWorkspaces
    {
        /// <summary>
        /// Returns true if at least one server was refreshed or any workspace of a vanished server
        /// was deleted. It returns false on cancellation, even when driveWks was already partly
        /// changed.
        /// </summary>
        internal static bool Update(
            List<DriveWorkspaceInfo> driveWks,
            HashSet<string> cloudServers,
            Dictionary<string, DateTime> drivesLastUpdateTimeUtcByCloudServer,
            string cloudDriveRootPath,
            TimeSpan updateWorkspaceListPeriod,
            OpenWorkspaceLinkToProcess.Workspace workspaceToOpen,
            CancellationToken cancelToken)
        {
            // A server counts as a change whenever its refresh finishes without error or
            // cancellation, even if no workspace was touched.
            bool hasChanges = UpdateForExistingCloudServers(
                driveWks,
                cloudServers,
                drivesLastUpdateTimeUtcByCloudServer,
                cloudDriveRootPath,
                updateWorkspaceListPeriod,
                workspaceToOpen,
                cancelToken);

            // Returning here skips the cleanup and the sort, but any edits the first pass already
            // made to driveWks stay in place.
            if (cancelToken.IsCancellationRequested)
                return false;

            // The organization cleanup runs every round, whether or not the first pass reported
            // changes.
            hasChanges = DeleteForOutOfDateCloudServers(
                driveWks,
                cloudServers,
                cloudDriveRootPath,
                cancelToken) || hasChanges;

            // Sorting runs last so the index it finds is the workspace's position in the final
            // list, after every removal and addition.
            SortWorkspacesIfNeeded(driveWks, workspaceToOpen);

            return hasChanges;
        }

        /// <summary>
        /// A server's timestamp is stored only after a successful refresh, so a server that failed
        /// or was cancelled is tried again on the next call.
        /// </summary>
        static bool UpdateForExistingCloudServers(
            List<DriveWorkspaceInfo> driveWks,
            HashSet<string> cloudServers,
            Dictionary<string, DateTime> drivesLastUpdateTimeUtcByCloudServer,
            string cloudDriveRootPath,
            TimeSpan updateWorkspaceListPeriod,
            OpenWorkspaceLinkToProcess.Workspace workspaceToOpen,
            CancellationToken cancelToken)
        {
            bool hasChanges = false;

            foreach (string cloudServer in cloudServers)
            {
                if (cancelToken.IsCancellationRequested)
                    return false;

                if (!drivesLastUpdateTimeUtcByCloudServer.TryGetValue(
                        cloudServer,
                        out DateTime drivesLastUpdateTimeUtc))
                {
                    // With MinValue, UtcNow minus this is larger than any period, so a server seen
                    // for the first time is refreshed at once.
                    drivesLastUpdateTimeUtc = DateTime.MinValue;
                }

                if (!IsUpdateForCloudServerNeeded(
                        cloudServer,
                        drivesLastUpdateTimeUtc,
                        updateWorkspaceListPeriod,
                        workspaceToOpen))
                {
                    continue;
                }

                if (!TryUpdateForCloudServer(driveWks, cloudServer, cloudDriveRootPath, cancelToken))
                    continue;

                // The time is taken after the refresh, so the next period is measured from when
                // this refresh finished.
                drivesLastUpdateTimeUtcByCloudServer[cloudServer] = DateTime.UtcNow;
                hasChanges = true;
            }

            return hasChanges;
        }

        /// <summary>
        /// The first test needs the elapsed time to be strictly greater than the period. For
        /// example, with a 5 minute period and a last refresh 3 minutes ago, the result is true
        /// only if a link is being opened and its organization equals this server's organization.
        /// </summary>
        static bool IsUpdateForCloudServerNeeded(
            string cloudServer,
            DateTime drivesLastUpdateTimeUtc,
            TimeSpan updateWorkspaceListPeriod,
            OpenWorkspaceLinkToProcess.Workspace workspaceToOpen)
        {
            if (DateTime.UtcNow - drivesLastUpdateTimeUtc > updateWorkspaceListPeriod)
                return true;

            if (workspaceToOpen == null)
                return false;

            // The == operator compares the two strings ordinally and case-sensitively.
            return Codice.CM.Common.ServerOrganizationParser.GetOrganizationFromServer(cloudServer) ==
                   workspaceToOpen.OrganizationName;
        }

        /// <summary>
        /// The order of steps matters. Stale workspaces are removed first, then
        /// UpdateWorkspacesLocation takes matched shares out of the dictionary, so AddNewWorkspaces
        /// receives only shares with no local workspace. Any exception is logged and returns false,
        /// so the server's timestamp does not advance.
        /// </summary>
        static bool TryUpdateForCloudServer(
            List<DriveWorkspaceInfo> driveWks,
            string cloudServer,
            string cloudDriveRootPath,
            CancellationToken cancelToken)
        {
            try
            {
                // ToDictionary throws if two shares have the same RepositoryId, and the catch
                // below turns that into a failed refresh for the whole server.
                IDictionary<RepId, WorkspaceShareInfo> workspaceByRepId = GetWorkspaceShares(
                    cloudServer).ToDictionary(share => share.RepositoryId);

                if (cancelToken.IsCancellationRequested)
                    return false;

                IWorkspaceHandler workspaceHandler = CmConnection.Get().GetWorkspaceHandler();

                RemoveOutOfDateWorkspaces(
                    cloudServer, workspaceByRepId, cloudDriveRootPath, driveWks, workspaceHandler, cancelToken);

                if (cancelToken.IsCancellationRequested)
                    return false;

                // With no shares, the previous step has already removed every workspace of this
                // server that had resolved repository info. There is nothing to move or add, and
                // the refresh still counts as successful.
                if (workspaceByRepId.Count == 0)
                    return true;

                UpdateWorkspacesLocation(
                    cloudServer, workspaceByRepId, cloudDriveRootPath, driveWks,
                    workspaceHandler, cancelToken);

                if (cancelToken.IsCancellationRequested)
                    return false;

                // An empty dictionary here means every share matched an existing workspace.
                if (workspaceByRepId.Count == 0)
                    return true;

                AddNewWorkspaces(cloudServer, workspaceByRepId.Values, cloudDriveRootPath, driveWks, cancelToken);

                return !cancelToken.IsCancellationRequested;
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "Error monitoring Cloud Drive for {0}: {1}{2}{3}",
                    cloudServer,
                    ex.Message,
                    Environment.NewLine,
                    ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Deletes every workspace whose repository server is not in cloudServers. Each entry is
        /// taken out of the list before its files are deleted. Exceptions from the deletion are not
        /// caught here.
        /// </summary>
        static bool DeleteForOutOfDateCloudServers(
            List<DriveWorkspaceInfo> driveWks,
            HashSet<string> cloudServers,
            string cloudDriveRootPath,
            CancellationToken cancelToken)
        {
            bool hasChanges = false;
            //iterating backwards because repositories will be removed from the collection
            for (int i = driveWks.Count - 1; i >= 0; i--)
            {
                if (cancelToken.IsCancellationRequested)
                    return false;

                DriveWorkspaceInfo wkInfo = driveWks[i];

                // An entry without repository info cannot be matched to a server;
                // RemoveOutOfDateWorkspaces tries to resolve it during a per-server pass.
                if (wkInfo.RepositoryInfo == null)
                    continue;

                // The set compares case-insensitively, as the per-server checks below do.
                if (cloudServers.Contains(wkInfo.RepositoryInfo.Server))
                    continue;

                mLog.DebugFormat(
                    "Workspace organization {0} no longer exists. Deleting its workspace at '{1}'.",
                    wkInfo.RepositoryInfo.Server, wkInfo.WorkspaceInfo.ClientPath);

                driveWks.RemoveAt(i);

                DeleteWorkspace(wkInfo, cloudDriveRootPath, CmConnection.Get().GetWorkspaceHandler());

                hasChanges = true;
            }

            return hasChanges;
        }

        /// <summary>
        /// Moves the entry whose ClientPath equals the link's workspace path to index 0 and keeps
        /// the others in their order. For example, [A, B, C] with C matching becomes [C, A, B]. The
        /// comparison is plain string inequality, not the path-aware comparison used elsewhere.
        /// </summary>
        static void SortWorkspacesIfNeeded(
            List<DriveWorkspaceInfo> driveWks,
            OpenWorkspaceLinkToProcess.Workspace workspaceToOpen)
        {
            if (driveWks.Count == 0)
                return;

            if (workspaceToOpen == null)
                return;

            int wkIndex = -1;

            for (int i = 0; i < driveWks.Count; i++)
            {
                if (driveWks[i].WorkspaceInfo.ClientPath != workspaceToOpen.WorkspacePath)
                    continue;

                wkIndex = i;
                break;
            }
            
            // If no entry matched, or the match is already first, the list is left as it is.
            if (wkIndex == -1 || wkIndex == 0)
                return;

            DriveWorkspaceInfo wkToOpen = driveWks[wkIndex];
            driveWks.RemoveAt(wkIndex);
            driveWks.Insert(0, wkToOpen);
        }
        
        /// <summary>
        /// Three organization error keys become an empty share list, so the caller removes all of
        /// this server's workspaces. Any other CmException is rethrown and ends up in
        /// TryUpdateForCloudServer's catch.
        /// </summary>
        static List<WorkspaceShareInfo> GetWorkspaceShares(string cloudServer)
        {
            try
            {
                return CmConnection.Get().GetCloudWorkspaceHandler(cloudServer).GetWorkspaceSharesForCallingUser();
            }
            catch (CmException ex)
            {
                if (ex.KeyMessage == "ORGANIZATION_IS_MISSING" ||
                    ex.KeyMessage == "ORGANIZATION_DOES_NOT_EXIST" ||
                    ex.KeyMessage == "ORGANIZATION_IS_DELETING")
                {
                    // The organization is missing or deleting => Nothing to sync
                    return new List<WorkspaceShareInfo>(0);
                }

                throw;
            }
        }

        /// <summary>
        /// For each local workspace on this server that has a share, the expected path is
        /// root/organization/share name. If the workspace is elsewhere, it is moved there. When the
        /// target folder belongs to another tracked workspace, as when two workspaces swap names,
        /// the workspace is first moved to a temporary GUID folder and finished in a second pass,
        /// once first-pass moves may have freed the target.
        /// </summary>
        static void UpdateWorkspacesLocation(
            string cloudServer,
            IDictionary<RepId, WorkspaceShareInfo> workspaceByRepId,
            string cloudDriveRootPath,
            List<DriveWorkspaceInfo> driveWks,
            IWorkspaceHandler workspaceHandler,
            CancellationToken cancelToken)
        {
            if (driveWks.Count == 0)
                return;

            List<PendingMove> pendingMoves = new List<PendingMove>();

            //iterating backwards because workspaces may be removed from the collection
            for (int i = driveWks.Count - 1; i >= 0; i--)
            {
                if (cancelToken.IsCancellationRequested)
                    break;

                DriveWorkspaceInfo wkInfo = driveWks[i];

                if (wkInfo.RepositoryInfo == null)
                    continue;

                if (!wkInfo.RepositoryInfo.Server.Equals(cloudServer, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (!workspaceByRepId.TryGetValue(wkInfo.RepositoryInfo.Id, out WorkspaceShareInfo workspaceShareInfo))
                    continue;

                // The share is taken out even when the path is unchanged, so AddNewWorkspaces does
                // not create a second workspace for the same repository.
                workspaceByRepId.Remove(wkInfo.RepositoryInfo.Id);

                string wkPath = Path.Combine(
                    cloudDriveRootPath,
                    GetOrganizationFromCloudServer(cloudServer),
                    workspaceShareInfo.Name);

                if (PathHelper.IsSameCleanPath(wkPath, wkInfo.WorkspaceInfo.ClientPath))
                    continue;

                mLog.DebugFormat(
                    "Workspace {0}@{1} was moved from '{2}'to '{3}'.",
                    wkInfo.RepositoryInfo.Id,
                    wkInfo.RepositoryInfo.Server,
                    wkInfo.WorkspaceInfo.ClientPath, wkPath);

                // If the target exists but is not a tracked workspace's path, the folder is
                // renamed to a backup and the workspace moves straight there. Otherwise it is
                // moved to a temporary path.
                bool moveToTemporaryPath = Directory.Exists(wkPath);

                if (moveToTemporaryPath &&
                    !driveWks.Any(d => PathHelper.IsSameCleanPath(d.WorkspaceInfo.ClientPath, wkPath)))
                {
                    BackupExistingDirectory(wkPath);
                    moveToTemporaryPath = false;
                }

                string previousWorkspacePath = wkInfo.WorkspaceInfo.ClientPath;

                // The temporary folder sits directly under the drive root with a fresh GUID name,
                // so TryDeleteOrganizationFolderIfEmpty never removes its parent.
                string moveWorkspacePath = moveToTemporaryPath
                    ? Path.Combine(cloudDriveRootPath, Guid.NewGuid().ToString())
                    : wkPath;

                // If the move fails, the old workspace is unregistered and its folder deleted. A
                // fresh workspace is then created at the final path and replaces the entry at
                // index i, keeping the old entry's timestamp, changeset id and connection
                // snapshot.
                if (!MoveWorkspace.Try(wkInfo.WorkspaceInfo, moveWorkspacePath, workspaceHandler,
                        out WorkspaceInfo newWkInfo))
                {
                    // Cannot move the existing workspace => Delete it and create a new one

                    mLog.DebugFormat(
                        "Workspace {0}@{1} cannot be moved from '{2}'to '{3}'." +
                        "A new one will be created instead of reusing the existing one",
                        wkInfo.RepositoryInfo.Id,
                        wkInfo.RepositoryInfo.Server,
                        previousWorkspacePath, wkPath);

                    workspaceHandler.DeleteWorkspace(wkInfo.WorkspaceInfo, false);
                    SafeDirectoryDeleteRecursive.Delete(previousWorkspacePath);

                    // Moving out may have left the previous organization folder empty.
                    TryDeleteOrganizationFolderIfEmpty(previousWorkspacePath, cloudDriveRootPath);

                    // Whatever still occupies the target is renamed to a backup name before the
                    // new workspace is created there.
                    if (Directory.Exists(wkPath))
                        BackupExistingDirectory(wkPath);

                    newWkInfo = CreateNewCloudDriveWorkspace(wkPath, wkInfo.RepositoryInfo);

                    driveWks[i] = new DriveWorkspaceInfo(
                        newWkInfo,
                        wkInfo.RepositoryInfo,
                        NewChangesInWk.Build(newWkInfo, new BuildWorkspacekIsRelevantNewChange()),
                        wkInfo.LastUpdateTimeUtc,
                        wkInfo.LastFullUpdatedChangesetId,
                        wkInfo.UvcsConnectionSnapshot);

                    continue;
                }

                // After a successful move, the previous organization folder may be empty.
                TryDeleteOrganizationFolderIfEmpty(previousWorkspacePath, cloudDriveRootPath);

                if (!moveToTemporaryPath)
                {
                    driveWks[i] = new DriveWorkspaceInfo(
                        newWkInfo,
                        wkInfo.RepositoryInfo,
                        NewChangesInWk.Build(newWkInfo, new BuildWorkspacekIsRelevantNewChange()),
                        wkInfo.LastUpdateTimeUtc,
                        wkInfo.LastFullUpdatedChangesetId,
                        wkInfo.UvcsConnectionSnapshot);
                    continue;
                }

                // Because the loop runs backwards, removing index i does not shift the entries it
                // has yet to visit. The entry is added back at the end of the list in the second
                // pass, so its position changes.
                driveWks.RemoveAt(i); // First remove it from the drive list

                // Second move it to the new drive list location:
                pendingMoves.Add(new PendingMove(
                    newWkInfo,
                    wkInfo.RepositoryInfo,
                    wkInfo.LastUpdateTimeUtc,
                    wkInfo.LastFullUpdatedChangesetId,
                    wkInfo.UvcsConnectionSnapshot,
                    wkPath));
            }

            // Runs after the whole first pass. Any directory still at the final path is backed up
            // first. If the move fails, the parked workspace is deleted and a fresh one is created
            // with reset state: MinValue, -1 and no connection snapshot.
            foreach (var (wkInfo, repInfo, lastUpdateTimeUtc, lastFullUpdatedChangesetId, uvcsConnectionSnapshot, finalPath) in pendingMoves)
            {
                if (Directory.Exists(finalPath))
                    BackupExistingDirectory(finalPath);

                if (MoveWorkspace.Try(wkInfo, finalPath, workspaceHandler, out WorkspaceInfo newWkInfo))
                {
                    driveWks.Add(new DriveWorkspaceInfo(newWkInfo, repInfo,
                        NewChangesInWk.Build(newWkInfo, new BuildWorkspacekIsRelevantNewChange()),
                        lastUpdateTimeUtc, lastFullUpdatedChangesetId, uvcsConnectionSnapshot));
                    continue;
                }

                workspaceHandler.DeleteWorkspace(wkInfo, false);
                SafeDirectoryDeleteRecursive.Delete(wkInfo.ClientPath);

                newWkInfo = CreateNewCloudDriveWorkspace(finalPath, repInfo);

                driveWks.Add(new DriveWorkspaceInfo(newWkInfo, repInfo,
                    NewChangesInWk.Build(newWkInfo, new BuildWorkspacekIsRelevantNewChange()),
                    DateTime.MinValue, -1, null));
            }
        }

        /// <summary>
        /// Entries without repository info, from any server, are resolved from workspace metadata.
        /// Missing metadata or REP_NOT_FOUND deletes the workspace, and other errors are logged
        /// with the entry kept for the next round. Entries of this server whose repository id has
        /// no share are then deleted.
        /// </summary>
        static void RemoveOutOfDateWorkspaces(
            string cloudServer,
            IDictionary<RepId, WorkspaceShareInfo> workspaceByRepId,
            string cloudDriveRootPath,
            List<DriveWorkspaceInfo> driveWks,
            IWorkspaceHandler workspaceHandler,
            CancellationToken cancelToken)
        {
            //iterating backwards because repositories will be removed from the collection
            for (int i = driveWks.Count - 1; i >= 0; i--)
            {
                if (cancelToken.IsCancellationRequested)
                    return;

                DriveWorkspaceInfo wkInfo = driveWks[i];

                if (wkInfo.RepositoryInfo == null)
                {
                    try
                    {
                        RepositoryInfo repInfo =  GetWorkspaceRepositoryInfo.Get(wkInfo.WorkspaceInfo);

                        if (repInfo == null)
                        {
                            mLog.DebugFormat(
                                "Workspace metadata is not initializedDeleting its workspace at '{0}'",
                                wkInfo.WorkspaceInfo.ClientPath);
                            driveWks.RemoveAt(i);
                            DeleteWorkspace(wkInfo, cloudDriveRootPath, workspaceHandler);
                            continue;
                        }

                        wkInfo = new DriveWorkspaceInfo(
                            wkInfo.WorkspaceInfo,
                            repInfo,
                            wkInfo.NewChangesInWorkspace,
                            wkInfo.LastUpdateTimeUtc,
                            wkInfo.LastFullUpdatedChangesetId,
                            wkInfo.UvcsConnectionSnapshot);
                        // The resolved entry is written back into the list, so later passes and
                        // DeleteForOutOfDateCloudServers can match it by server.
                        driveWks[i] = wkInfo;
                    }
                    catch (CmException ex) when (ex.KeyMessage == "REP_NOT_FOUND")
                    {
                        mLog.DebugFormat(
                            "Workspace repository no longer exists. Deleting its workspace at '{0}'.",
                            wkInfo.WorkspaceInfo.ClientPath);
                        driveWks.RemoveAt(i);
                        DeleteWorkspace(wkInfo, cloudDriveRootPath, workspaceHandler);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        mLog.ErrorFormat(
                            "Workspace at '{0}' repository cannot be resolved. Error:{1}{2}{3}",
                            wkInfo.WorkspaceInfo.ClientPath,
                            ex.Message,
                            Environment.NewLine,
                            ex.StackTrace);
                        // The entry stays with null repository info, and every other pass skips it
                        // until a later resolve succeeds.
                        continue;
                    }
                }

                if (workspaceByRepId.ContainsKey(wkInfo.RepositoryInfo.Id))
                    continue;

                if (!wkInfo.RepositoryInfo.Server.Equals(cloudServer, StringComparison.OrdinalIgnoreCase))
                    continue;

                mLog.DebugFormat(
                    "Workspace {0}@{1} no longer exists. Deleting its workspace at '{2}'.",
                    wkInfo.RepositoryInfo.Id, wkInfo.RepositoryInfo.Server, wkInfo.WorkspaceInfo.ClientPath);

                driveWks.RemoveAt(i);

                DeleteWorkspace(wkInfo, cloudDriveRootPath, workspaceHandler);
            }
        }

        /// <summary>
        /// The connection metadata and the full-update flag are cleared while the workspace is
        /// still registered. Then the workspace is unregistered, its folder deleted and its
        /// organization folder pruned. The resolver cache is invalidated for just this repository
        /// when it is known, and cleared entirely otherwise.
        /// </summary>
        static void DeleteWorkspace(
            DriveWorkspaceInfo driveWk,
            string cloudDriveRootPath,
            IWorkspaceHandler workspaceHandler)
        {
            if (driveWk.UvcsConnectionSnapshot != null)
                UpdateUvcsConnection.DeleteUvcsConnectionMetadata(driveWk.WorkspaceInfo);

            FullUpdateFlagStorage.Disable(driveWk.WorkspaceInfo);

            workspaceHandler.DeleteWorkspace(driveWk.WorkspaceInfo, false);
            SafeDirectoryDeleteRecursive.Delete(driveWk.WorkspaceInfo.ClientPath);
            TryDeleteOrganizationFolderIfEmpty(driveWk.WorkspaceInfo.ClientPath, cloudDriveRootPath);

            if (driveWk.RepositoryInfo != null)
            {
                RepositorySpecResolverProvider.InvalidateRepository(driveWk.RepositoryInfo);
                return;
            }

            RepositorySpecResolverProvider.Invalidate();
        }

        /// <summary>
        /// For each remaining share, the repository is looked up on this server. The share is
        /// skipped if the repository is missing or another workspace is registered at the target
        /// path. Otherwise any stray folder is backed up, a workspace is created, and it is
        /// appended with reset state.
        /// </summary>
        static void AddNewWorkspaces(
            string cloudServer,
            ICollection<WorkspaceShareInfo> newWorkspaces,
            string cloudDriveRootPath,
            List<DriveWorkspaceInfo> driveWks,
            CancellationToken cancelToken)
        {
            foreach (WorkspaceShareInfo newWkInfo in newWorkspaces)
            {
                if (cancelToken.IsCancellationRequested)
                    return;

                RepositoryInfo newRepInfo =
                    CmConnection.Get().GetRepositoryHandler(cloudServer).GetRepositoryInfo(newWkInfo.RepositoryId);

                if (newRepInfo == null)
                {
                    mLog.WarnFormat(
                        "Workspace '{0}' doesn't exist at '{1}'. Skipped",
                        newWkInfo.RepositoryId, cloudServer);
                    continue;
                }

                // Records cloudServer as the explicitly resolved server on the repository info
                // before it is stored and used to build the selector.
                newRepInfo.SetExplicitResolvedServer(cloudServer);

                string wkPath = Path.Combine(
                    cloudDriveRootPath,
                    GetOrganizationFromCloudServer(cloudServer),
                    newWkInfo.Name);

                // A skipped share stays unadded and is offered again on the server's next refresh.
                if (CmConnection.Get().GetWorkspaceHandler().GetWorkspaceFromPath(wkPath) != null)
                {
                    mLog.ErrorFormat(
                        "Skip workspace {0}@{1} at '{2}' because there is another workspace on the same path",
                        newRepInfo.Id, newRepInfo.Server, wkPath);
                    continue;
                }

                mLog.DebugFormat(
                    "New Workspace {0}@{1} at '{2}'.",
                    newRepInfo.Id,
                    newRepInfo.Server,
                    wkPath);

                if (Directory.Exists(wkPath))
                    BackupExistingDirectory(wkPath);

                WorkspaceInfo wkInfo = CreateNewCloudDriveWorkspace(wkPath, newRepInfo);

                driveWks.Add(new DriveWorkspaceInfo(wkInfo, newRepInfo,
                    NewChangesInWk.Build(wkInfo, new BuildWorkspacekIsRelevantNewChange()),
                    DateTime.MinValue, -1, null));
            }
        }

        /// <summary>
        /// The workspace name is "cloud-drive-" followed by a new GUID, which also serves as the
        /// workspace id. The repository is added to the resolver before the selector "name@server"
        /// is set. The full-update flag enabled here is the one DeleteWorkspace disables.
        /// </summary>
        static WorkspaceInfo CreateNewCloudDriveWorkspace(string wkPath, RepositoryInfo repInfo)
        {
            RepositorySpecResolverProvider.UpdateRepository(repInfo);

            Guid wkGuid = Guid.NewGuid();
            WorkspaceInfo newWkInfo = new WorkspaceInfo("cloud-drive-" + wkGuid, wkPath, wkGuid);

            CmConnection.Get().GetWorkspaceHandler().CreateWorkspace(newWkInfo, false, out var _);

            string sampleSelector = SelectorBuilder.GetSampleSelector(
                repInfo.Name + "@" + repInfo.Server, null);

            CmConnection.Get().GetSelectorHandler().SetSelector(newWkInfo, sampleSelector);
            CmConnection.Get().GetWorkspaceTreeHandler().SetAsGameUIWorkspace(newWkInfo);

            FullUpdateFlagStorage.Enable(newWkInfo);

            return newWkInfo;
        }

        /// <summary>
        /// The backup path is the first free name among "&lt;path&gt;.backup",
        /// "&lt;path&gt;.backup.1", "&lt;path&gt;.backup.2" and so on. For example, if X.backup and
        /// X.backup.1 exist, X is renamed to X.backup.2.
        /// </summary>
        static void BackupExistingDirectory(string wkPath)
        {
            string backupPath = wkPath + ".backup";

            int backupNum = 0;
            while (Directory.Exists(backupPath))
            {
                backupPath = $"{wkPath}.backup.{++backupNum}";
            }

            Directory.Move(wkPath, backupPath);
        }

        /// <summary>
        /// The organization folder is the workspace path's parent. It is deleted only when it holds
        /// nothing or only a .DS_Store file. A failed delete, such as a non-recursive delete on a
        /// folder that has since gained content, is logged at debug level and ignored.
        /// </summary>
        static void TryDeleteOrganizationFolderIfEmpty(string wkPath, string cloudDriveRootPath)
        {
            string orgPath = Path.GetDirectoryName(wkPath);

            if (PathHelper.IsSamePath(orgPath, cloudDriveRootPath))
                return; // Organization path is the drive root, can't be deleted

            string[] entries = Directory.GetFileSystemEntries(orgPath);

            if (entries.Length > 1)
                return; // is not empty

            try
            {
                // On Mac, hidden DS_Store files are left in empty folders
                if (entries.Length == 1 && Path.GetFileName(entries[0]) == ".DS_Store")
                {
                    File.Delete(entries[0]);
                }

                Directory.Delete(orgPath, false);
            }
            catch (Exception ex)
            {
                mLog.DebugFormat("Cannot delete the organization path '{0}'. Error: {1}", orgPath, ex.Message);
            }
        }

        /// <summary>
        /// Takes the organization part of the parsed server string, which becomes the folder name
        /// under the drive root.
        /// </summary>
        static string GetOrganizationFromCloudServer(string cloudServer)
        {
            return CmConnection.Get().GetBuildPlasticServer().FromString(cloudServer).Organization;
        }

        /// <summary>
        /// Holds a workspace parked at a temporary path, the state to restore on its new entry and
        /// the path it must reach. It is deconstructed positionally in the second pass, so the
        /// field order must match that loop.
        /// </summary>
        record PendingMove(
            WorkspaceInfo WorkspaceInfo,
            RepositoryInfo RepositoryInfo,
            DateTime LastUpdateTimeUtc,
            long LastFullUpdatedChangesetId,
            UvcsConnectionSnapshot UvcsConnectionSnapshot,
            string FinalPath);

        /// <summary>
        /// One static logger named "CloudDrive" is used for all messages in this class.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("CloudDrive");
    }
}
