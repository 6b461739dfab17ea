/*
 * Runs one sync pass for a cloud drive workspace: it first decides whether a pass is due, then
 * brings the workspace up to the head changeset of the repository's main branch, refreshes the
 * connection snapshot from the server, checks in local changes, and finally pushes snapshot
 * changes back. The download side applies local changes in memory, compares that tree against the
 * head tree, applies for real only the local changes the update touches, and then downloads the
 * out-of-date items. Problems from each side are gathered as workspace-relative ErrorMessage lists
 * and handed to SyncStatus, which is also moved through its stages along the way. Any exception
 * ends the pass and backdates the last update time so the next call retries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Merge;
using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.GameUI.Checkin;
using Codice.Client.GameUI.Update;
using Codice.CM.Common;
using Codice.CM.Common.Mount;
using Codice.CM.Common.Tree;
using Codice.CM.Common.Update.Partial;
using Codice.CM.WorkspaceServer.Tree.GameUI;
using Codice.LogWrapper;

namespace CloudDrive.Monitoring
{
    /// <summary>
    /// Stateless entry point; all per-workspace state lives in the DriveWorkspaceInfo passed in,
    /// which this code both reads and updates.
    /// </summary>
    internal static class MonitorCloudDriveWorkspace
    {
        /// <summary>
        /// Order matters: the download runs before the check-in so local changes are merged with
        /// server changes first. The snapshot upload runs only when the earlier refresh did not
        /// throw. A cancellation seen between stages leaves SyncStatus waiting and returns without
        /// touching LastUpdateTimeUtc.
        /// </summary>
        internal static void Monitor(
            DriveWorkspaceInfo driveWkInfo,
            TimeSpan updatePeriod,
            OpenWorkspaceLinkToProcess.Workspace workspaceToOpen,
            SyncStatus syncStatus,
            CancellationToken cancelToken)
        {
            try
            {
                // Returns before any server call, so a pass that is not due costs nothing and
                // leaves SyncStatus as it is.
                if (!IsUpdateNeeded(driveWkInfo, updatePeriod, workspaceToOpen))
                    return;

                long lastChangesetInServer = CmConnection.Get()
                    .GetBranchHandler(driveWkInfo.RepositoryInfo.Server)
                    .GetMainBranch(driveWkInfo.RepositoryInfo.Id).Changeset;
                // The token is checked after the slow head query so a cancel does not start the
                // update stage.
                if (cancelToken.IsCancellationRequested)
                {
                    syncStatus.SetWaitingStage();
                    return;
                }

                string organizationName = ServerOrganizationParser.GetOrganizationFromServer(
                    driveWkInfo.RepositoryInfo.Server);

                // Stays null when the head changeset equals the one last fully updated to, since
                // no download is attempted then.
                List<ErrorMessage> downloadSyncIssues = null;

                if (lastChangesetInServer != driveWkInfo.LastFullUpdatedChangesetId)
                {
                    // The changeset is recorded only on a fully clean update; after a cancel or
                    // any per-path issue it stays unchanged, so the next pass sees a difference
                    // and tries again.
                    if (TryFullUpdateWorkspaceToHeadChanges(
                            organizationName,
                            driveWkInfo.RepositoryInfo,
                            driveWkInfo.WorkspaceInfo,
                            lastChangesetInServer,
                            syncStatus,
                            cancelToken,
                            out downloadSyncIssues))
                    {
                        driveWkInfo.LastFullUpdatedChangesetId = lastChangesetInServer;
                    }
                }

                // Not guarded by the token above, so a cancel raised during the update still lets
                // this refresh run before the pass stops here.
                bool bConnectionRefreshed = TryUpdateUvcsConnectionMetadataFromServer(driveWkInfo);
                if (cancelToken.IsCancellationRequested)
                {
                    syncStatus.SetWaitingStage();
                    return;
                }

                List<ErrorMessage> uploadSyncIssues;
                CheckinLocalChanges(
                    organizationName,
                    driveWkInfo.WorkspaceInfo,
                    syncStatus,
                    cancelToken,
                    out uploadSyncIssues);

                // A false result means the refresh threw, and pushing a snapshot that may not be
                // current is skipped.
                if (bConnectionRefreshed)
                    TryUploadVcsWorkspaceTreeChangesIfNeeded(driveWkInfo);

                // Set even if the check-in stopped early on a cancel, so the next pass waits a
                // full period unless new changes or an open request arrive.
                driveWkInfo.LastUpdateTimeUtc = DateTime.UtcNow;

                syncStatus.UpdateWorkspaceSyncIssues(driveWkInfo.WorkspaceInfo,
                    SyncStatus.WorkspaceSyncIssues.BuildForOperationIssues(
                        driveWkInfo.LastUpdateTimeUtc, downloadSyncIssues, uploadSyncIssues));
                syncStatus.SetWaitingStage();
            }
            catch (Exception ex)
            {
                // Only the last segment of the client path is logged, which keeps full local paths
                // out of the log line.
                mLog.ErrorFormat("Error monitoring Cloud Drive workspace '{0}': {1}{2}{3}",
                    Path.GetFileName(driveWkInfo.WorkspaceInfo.ClientPath),
                    ex.Message, Environment.NewLine, ex.StackTrace);

                // Force an update retry as soon as possible after the already expired updatePeriod
                driveWkInfo.LastUpdateTimeUtc = DateTime.UtcNow - updatePeriod;

                // The exception becomes a single issue keyed by the workspace root path, replacing
                // whatever issues the workspace showed before.
                syncStatus.UpdateWorkspaceSyncIssues(driveWkInfo.WorkspaceInfo,
                    SyncStatus.WorkspaceSyncIssues.BuildForMonitorIssue(
                        driveWkInfo.LastUpdateTimeUtc,
                        new ErrorMessage(driveWkInfo.WorkspaceInfo.ClientPath, ex.Message)));
                syncStatus.SetWaitingStage();
            }
        }

        /// <summary>
        /// Three triggers, checked in order: period elapsed, changes detected in the workspace, or
        /// a pending open request for this same workspace path. For example, with a 5 minute period
        /// and a last update 4 minutes ago, the pass runs only if new changes were detected or the
        /// workspace to open has this client path.
        /// </summary>
        static bool IsUpdateNeeded(
            DriveWorkspaceInfo driveWkInfo,
            TimeSpan updatePeriod,
            OpenWorkspaceLinkToProcess.Workspace workspaceToOpen)
        {
            // Strictly greater than, so after the backdating in the catch block any positive
            // elapsed time makes a pass due: failing at time T stores T minus 5 minutes, and one
            // second later the elapsed 5m01s exceeds the 5 minute period.
            if (DateTime.UtcNow - driveWkInfo.LastUpdateTimeUtc > updatePeriod)
                return true;

            if (driveWkInfo.NewChangesInWorkspace.Detected())
                return true;

            if (workspaceToOpen == null)
                return false;

            // Plain string equality, so the paths must match exactly, including case and trailing
            // separators.
            return driveWkInfo.WorkspaceInfo.ClientPath == workspaceToOpen.WorkspacePath;
        }

        /// <summary>
        /// Returns true only when nothing was cancelled and no path reported a problem;
        /// downloadSyncIssues is always a new list, even on early return.
        /// </summary>
        static bool TryFullUpdateWorkspaceToHeadChanges(
            string organizationName,
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            long headCset,
            SyncStatus syncStatus,
            CancellationToken cancelToken,
            out List<ErrorMessage> downloadSyncIssues)
        {
            downloadSyncIssues = new List<ErrorMessage>();

            syncStatus.SetCalculatingRemoteChangesStage(organizationName, wkInfo.ClientPath);

            MovedMatchingOptions movedMatchingOptions = DefaultMovedMatchingOptions.Build();

            // Works on an in-memory copy, giving the local tree and change tree that the
            // out-of-date calculation compares with the server tree without altering the workspace
            // yet.
            ApplyWorkspaceLocalChanges.ResultForGluon applyChangesResult =
                ApplyWorkspaceLocalChanges.ApplyInMemoryForGluon(wkInfo, movedMatchingOptions);

            if (cancelToken.IsCancellationRequested)
                return false;

            OutOfDateCalculator.InvolvedChangedItems involvedChangedItems =
                new OutOfDateCalculator.InvolvedChangedItems();

            List<ErrorMessage> errorMessages = new List<ErrorMessage>();

            // May return null when cancelled while fetching the head tree; the token check below
            // always catches that, because a cancelled token stays cancelled.
            OutOfDateItems outOfDateItems = CalculateOutOfDateItems(
                repInfo, wkInfo, headCset,
                applyChangesResult, involvedChangedItems,
                errorMessages, cancelToken);

            RegisterOperationSyncIssues.FromErrorMessages(
                wkInfo.ClientPath, "updated", errorMessages, downloadSyncIssues, mLog);

            if (cancelToken.IsCancellationRequested)
                return false;

            List<ItemError> ignoredErrors;
            // Must run after the calculation, since it uses involvedChangedItems filled in there
            // and may remove entries from outOfDateItems.
            ApplyChanges(
                wkInfo, applyChangesResult,
                outOfDateItems, involvedChangedItems,
                movedMatchingOptions, cancelToken, out ignoredErrors);

            if (cancelToken.IsCancellationRequested)
                return false;

            RegisterOperationSyncIssues.FromItemErrors(
                wkInfo.ClientPath, "updated", ignoredErrors, downloadSyncIssues, mLog);

            // With nothing to download, the result rests only on issues already gathered, and the
            // download stage and usage event are skipped.
            if (!outOfDateItems.HasOutOfDateItems())
                return downloadSyncIssues.Count == 0;

            TrackFeatureUseEvent.For(
                PlasticGui.Plastic.API.GetRepositorySpec(wkInfo), "partial update");

            UpdateProgress updateProgress = new UpdateProgress();

            syncStatus.SetDownloadingStage(organizationName, wkInfo.ClientPath, updateProgress);

            // Any failure of individual items ends up in updateProgress.ErrorMessages, which is
            // read right after.
            Update(wkInfo, outOfDateItems, updateProgress);

            RegisterOperationSyncIssues.FromErrorMessages(
                wkInfo.ClientPath, "updated", updateProgress.ErrorMessages, downloadSyncIssues, mLog);

            return downloadSyncIssues.Count == 0;
        }

        /// <summary>
        /// Downloads and writes the out-of-date items grouped by mount, sorted with the platform
        /// path sorter.
        /// </summary>
        static void Update(
            WorkspaceInfo wkInfo,
            OutOfDateItems outOfDateItems,
            UpdateProgress updateProgress)
        {
            IUpdateDownloader downloader = BuildUpdateDownloader.ForWorkspace(
                wkInfo, CmConnection.Get().GetWorkspaceTreeHandler(), updateProgress);

            // Conflicts that would need an external merge tool cannot open one here, because
            // NoMergeTool refuses every launch.
            OutOfDateUpdate outOfDateUpdate = new OutOfDateUpdate(
                wkInfo,
                downloader,
                null,
                updateProgress,
                new MergeSolvedFileConflicts(),
                new NoMergeTool());

            outOfDateUpdate.Run(
                outOfDateItems.GetOutOfDateItemsByMountList(PathHelper.GetPathSorter()),
                outOfDateItems.GetFileConflicts(),
                MergeContributorType.Cli);
        }

        /// <summary>
        /// Builds the server tree of the workspace root mount at the head changeset and diffs it
        /// with the in-memory local tree, filling errorMessages and involvedChangedItems as side
        /// outputs.
        /// </summary>
        static OutOfDateItems CalculateOutOfDateItems(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            long headCset,
            ApplyWorkspaceLocalChanges.ResultForGluon applyChangesResult,
            OutOfDateCalculator.InvolvedChangedItems involvedChangedItems,
            List<ErrorMessage> errorMessages,
            CancellationToken cancelToken)
        {
            // headCset is narrowed to int for this lookup.
            Codice.Client.Common.GameUI.GameUITreeContent rootDataContent =
                ChangesetTreeSolver.GetTreeForMount(
                    wkInfo, MountPointId.WORKSPACE_ROOT, repInfo, (int)headCset);

            if (cancelToken.IsCancellationRequested)
                return null;

            return OutOfDateCalculator.CalculateOutOfDateItems(
                wkInfo.ClientPath,
                repInfo.GetRepSpec(),
                Codice.Client.Common.GameUI.ConvertConfigurationTreeNode.ToTreeNode(applyChangesResult.LocalTree),
                rootDataContent.Tree,
                (WorkspaceTreeChangedNode)applyChangesResult.ChangedTree,
                PartialUpdateCmdImpl.CalculateFullyCheckedDirsBasedOnWkMode(wkInfo),
                errorMessages,
                involvedChangedItems,
                GetOutOfDateCalculatorOptions.ForWorkspace(wkInfo),
                PathHelper.GetPathComparison(),
                PathHelper.GetPathSorter());
        }

        /// <summary>
        /// Applies to the real workspace only the local changes that overlap the pending update, so
        /// unrelated edits stay for the later check-in. ignoredErrors is null on every early
        /// return, which the issue registration below accepts.
        /// </summary>
        static void ApplyChanges(
            WorkspaceInfo wkInfo,
            ApplyWorkspaceLocalChanges.ResultForGluon applyChangesResult,
            OutOfDateItems outOfDateItems,
            OutOfDateCalculator.InvolvedChangedItems involvedChangedItems,
            MovedMatchingOptions movedMatchingOptions,
            CancellationToken cancelToken,
            out List<ItemError> ignoredErrors)
        {
            ignoredErrors = null;

            if (applyChangesResult.AppliedChanges == null ||
                applyChangesResult.AppliedChanges.Count == 0)
                return;

            // Filters the in-memory applied changes down to those whose items appear in
            // involvedChangedItems.
            List<ChangeInfo> changesInvolvedInUpdate = CalculateLocalChangesInvolvedInUpdate.Calculate(
                applyChangesResult.AppliedChanges, involvedChangedItems);

            if (changesInvolvedInUpdate == null || changesInvolvedInUpdate.Count == 0)
                return;

            if (cancelToken.IsCancellationRequested)
                return;

            ApplyWorkspaceLocalChanges.ApplyForGluon(
                wkInfo, changesInvolvedInUpdate, movedMatchingOptions, out ignoredErrors);

            // When every change applied, the out-of-date set is left intact.
            if (ignoredErrors == null || ignoredErrors.Count == 0)
                return;

            IWorkspaceTreeHandler workspaceTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            // Each path that failed to apply is dropped from the changed items, so the update will
            // not overwrite an item whose local change was not applied.
            foreach (ItemError ignoredError in ignoredErrors)
            {
                MountPointId mountPointId;
                object wktreeItemId = workspaceTreeHandler.GetItemIdWithMountPointIdFromPath(
                    wkInfo, ignoredError.Path, out mountPointId);

                // Paths with no workspace tree entry have nothing to remove and are skipped.
                if (wktreeItemId == null)
                    continue;

                outOfDateItems.RemoveChanged(mountPointId, wktreeItemId);
            }
        }

        /// <summary>
        /// Finds local changes under the whole workspace, registers them, and checks them in when
        /// the workspace tree reports any; failures from both steps land in uploadSyncIssues.
        /// </summary>
        static void CheckinLocalChanges(
            string organizationName,
            WorkspaceInfo wkInfo,
            SyncStatus syncStatus,
            CancellationToken cancelToken,
            out List<ErrorMessage> uploadSyncIssues)
        {
            uploadSyncIssues = new List<ErrorMessage>();

            syncStatus.SetSearchingLocalChangesStage(organizationName, wkInfo.ClientPath);

            ApplyLocalChangesCmdImpl applyLocalChangesCmdImpl =
                new ApplyLocalChangesCmdImpl(wkInfo, null);

            ApplyLocalChangesOptions applyLocalChangesOptions = new ApplyLocalChangesOptions();

            applyLocalChangesOptions.bIncludeDependencies = true;
            // Failed check-outs are skipped instead of ending the search; they come back in
            // IgnoredErrors and are registered as issues below.
            applyLocalChangesOptions.bIgnoreFailedCOs = true;
            applyLocalChangesOptions.Operation = DependenciesOperation.Auto;

            applyLocalChangesOptions.TypesToApply = (ChangeTypes)281;

            applyLocalChangesOptions.MatchingOptions = new MovedMatchingOptions();
            applyLocalChangesOptions.MatchingOptions.AllowedChangesPerUnit = 0.2;

            // Move detection pairs a deleted and an added file only when their extensions match,
            // for both text and binary files, and ignores end-of-line and whitespace differences
            // when comparing text.
            applyLocalChangesOptions.MatchingOptions.bTxtMatchingOnlySameExtension = true;
            applyLocalChangesOptions.MatchingOptions.bBinMatchingOnlySameExtension = true;
            applyLocalChangesOptions.MatchingOptions.bIgnoreEolAndWhitespaces = true;

            ApplyLocalChangesResult applyLocalChangesResult =
                applyLocalChangesCmdImpl.ApplyLocalChanges(
                    new List<string> { wkInfo.ClientPath }, applyLocalChangesOptions);

            RegisterOperationSyncIssues.FromItemErrors(
                wkInfo.ClientPath, "checked-in",
                applyLocalChangesResult.IgnoredErrors, uploadSyncIssues, mLog);

            // HasChanges is asked after the search, so changes registered in this pass count; a
            // cancel here skips the upload but keeps the issues found so far.
            if (!CmConnection.Get().GetWorkspaceTreeHandler().HasChanges(wkInfo) ||
                cancelToken.IsCancellationRequested)
                return;

            TrackFeatureUseEvent.For(
                PlasticGui.Plastic.API.GetRepositorySpec(wkInfo), "partial checkin");

            CheckinProgress checkinProgress = new CheckinProgress();

            CheckinOperation checkinOperation = new CheckinOperation(
                wkInfo,
                checkinProgress,
                false,
                false);

            syncStatus.SetUploadingStage(
                organizationName, wkInfo.ClientPath,
                checkinOperation, checkinProgress);

            string comment;
            List<ItemError> itemErrors;
            // The returned comment is not used; only itemErrors feeds the upload issues.
            checkinOperation.Checkin(
                new string[] { wkInfo.ClientPath },
                "Cloud Drive checkin", true, true,
                out comment, out itemErrors);

            RegisterOperationSyncIssues.FromItemErrors(
                wkInfo.ClientPath, "checked-in", itemErrors, uploadSyncIssues, mLog);
        }

        /// <summary>
        /// Returns false only when an exception is thrown; when the server has nothing newer the
        /// stored snapshot is kept and true is still returned.
        /// </summary>
        static bool TryUpdateUvcsConnectionMetadataFromServer(DriveWorkspaceInfo driveWkInfo)
        {
            try
            {
                UvcsConnectionSnapshot uvcsConnectionUpdated;
                if (!UpdateUvcsConnection.TryUpdateFromServer(
                        driveWkInfo.RepositoryInfo.Server, driveWkInfo.RepositoryInfo.Id,
                        driveWkInfo.UvcsConnectionSnapshot, driveWkInfo.WorkspaceInfo,
                        out uvcsConnectionUpdated))
                    return true;

                // The in-memory snapshot is replaced before saving, so a failing save leaves
                // memory and store out of step and returns false.
                driveWkInfo.UvcsConnectionSnapshot = uvcsConnectionUpdated;

                UvcsConnectionSnapshot.Store.Save(
                    driveWkInfo.WorkspaceInfo, driveWkInfo.UvcsConnectionSnapshot);

                return true;
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "Error updating UVCS connections from server for cloud workspace '{0}': {1}{2}{3}",
                    Path.GetFileName(driveWkInfo.WorkspaceInfo.ClientPath),
                    ex.Message, Environment.NewLine, ex.StackTrace);

                return false;
            }
        }

        /// <summary>
        /// Pushes local snapshot changes to the server and stores the result; exceptions are logged
        /// and dropped, so the sync pass carries on.
        /// </summary>
        static void TryUploadVcsWorkspaceTreeChangesIfNeeded(DriveWorkspaceInfo driveWkInfo)
        {
            try
            {
                UvcsConnectionSnapshot uvcsConnectionToUpload;
                if (!UpdateUvcsConnection.TryUpdateToServer(
                        driveWkInfo.RepositoryInfo.Server, driveWkInfo.RepositoryInfo.Id,
                        driveWkInfo.UvcsConnectionSnapshot, driveWkInfo.WorkspaceInfo,
                        out uvcsConnectionToUpload))
                    return;

                driveWkInfo.UvcsConnectionSnapshot = uvcsConnectionToUpload;

                UvcsConnectionSnapshot.Store.Save(
                    driveWkInfo.WorkspaceInfo, driveWkInfo.UvcsConnectionSnapshot);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    "Error updating UVCS connections to server for cloud workspace '{0}': {1}{2}{3}",
                    Path.GetFileName(driveWkInfo.WorkspaceInfo.ClientPath),
                    ex.Message, Environment.NewLine, ex.StackTrace);
            }
        }

        /// <summary>
        /// Single logger shared by the monitor and the issue-registration helpers.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("CloudDrive");

        /// <summary>
        /// Converts operation errors into ErrorMessage entries with workspace-relative paths,
        /// appends them to a shared issue list, and logs each one as a warning.
        /// </summary>
        static class RegisterOperationSyncIssues
        {
            /// <summary>
            /// A null input list adds nothing; the entries are the caller's own objects and their
            /// paths are rewritten in place.
            /// </summary>
            internal static void FromErrorMessages(
                string wkPath, string operation,
                List<ErrorMessage> operationErrorMessages,
                List<ErrorMessage> operationSyncIssues,
                ILog log)
            {
                if (operationErrorMessages == null)
                    return;

                foreach (ErrorMessage errorMessage in operationErrorMessages)
                {
                    RegisterErrorMessage(wkPath, operation, errorMessage, operationSyncIssues, log);
                }
            }

            /// <summary>
            /// operationToLog fills the log sentence, giving lines such as "Path 'x' cannot be
            /// updated due to error: y".
            /// </summary>
            internal static void FromItemErrors(
                string wkPath, string operationToLog,
                List<ItemError> operationItemErrors,
                List<ErrorMessage> operationSyncIssues,
                ILog log)
            {
                if (operationItemErrors == null)
                    return;

                foreach (ItemError itemError in operationItemErrors)
                {
                    // Only the message of the exception is kept; its type and stack trace are not
                    // carried into the issue.
                    ErrorMessage errorMessage = new ErrorMessage(
                        itemError.Path, itemError.Error.Message);

                    RegisterErrorMessage(
                        wkPath, operationToLog, errorMessage, operationSyncIssues, log);
                }
            }

            static void RegisterErrorMessage(
                string wkPath, string operationToLog,
                ErrorMessage errorMessage, List<ErrorMessage> operationSyncIssues,
                ILog log)
            {
                // Paths outside the workspace keep their original form; paths inside become
                // relative to the workspace root.
                if (PathHelper.IsContainedOn(errorMessage.Path, wkPath))
                {
                    errorMessage.UpdatePath(
                        WorkspacePath.GetWorkspaceRelativePath(wkPath, errorMessage.Path));
                }

                operationSyncIssues.Add(errorMessage);

                log.WarnFormat(
                    "Path '{0}' cannot be {1} due to error: {2}",
                    errorMessage.Path, operationToLog, errorMessage.Error);
            }
        }

        /// <summary>
        /// Merge tool launcher that launches nothing and always reports false, so the update cannot
        /// fall back to an interactive merge.
        /// </summary>
        class NoMergeTool : IToolLauncher
        {
            public bool Launch(
                string tool, string args, string fileExtensions)
            {
                return false;
            }
        }
    }
}
