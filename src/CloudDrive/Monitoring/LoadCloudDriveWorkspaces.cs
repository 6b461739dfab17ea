/*
 * Builds the list of drive workspaces from the workspaces the connection reports, keeping only
 * those whose client path lies under the drive root. FromDisk creates the root if it is missing.
 * For each workspace it either adopts it, marking it as a game UI workspace and enabling a full
 * update the first time, or removes it with TryDeleteWorkspace when it lies outside the root or
 * reading it throws. Cancellation is checked before each workspace and ends the load with null
 * instead of a partial list.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.WkTree;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer.DataStore.Configuration;
using Codice.LogWrapper;

using System.IO;
using System.Threading;

namespace CloudDrive.Monitoring
{
    internal static class LoadCloudDriveWorkspaces
    {
        internal static List<DriveWorkspaceInfo> FromDisk(
            string cloudDriveRootPath,
            CancellationToken cancelToken)
        {
            // The root is created even when no workspaces exist, so it is on disk after any call
            // that gets past this step.
            if (!Directory.Exists(cloudDriveRootPath))
            {
                Directory.CreateDirectory(cloudDriveRootPath);
            }

            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();

            WorkspaceInfo[] workspaces = wkHandler.GetWorkspaceList();

            // A null or empty workspace list gives an empty result, not null; null is returned
            // only on cancellation.
            if ((workspaces == null) || (workspaces.Length == 0))
            {
                return new List<DriveWorkspaceInfo>();
            }

            IWorkspaceTreeHandler wkTreeHandler = CmConnection.Get().GetWorkspaceTreeHandler();

            List<DriveWorkspaceInfo> result = new List<DriveWorkspaceInfo>(
                workspaces.Length);

            foreach (WorkspaceInfo wkInfo in workspaces)
            {
                try
                {
                    // Returning null discards any workspaces already added to result, so callers
                    // must treat null as a cancelled load.
                    if (cancelToken.IsCancellationRequested)
                        return null;

                    // Workspaces outside the drive root are deleted, not just left out of the
                    // result.
                    if (!PathHelper.IsContainedOn(wkInfo.ClientPath, cloudDriveRootPath))
                    {
                        TryDeleteWorkspace(wkInfo, wkHandler);
                        continue;
                    }

                    // The value stays -1 for workspaces already marked as game UI. On first
                    // adoption the loaded changeset is read before the workspace is marked.
                    long initialChangeset = -1;

                    if (!wkTreeHandler.IsGameUIWorkspace(wkInfo))
                    {
                        initialChangeset = wkTreeHandler.GetLoadedChangeset(wkInfo);
                        wkTreeHandler.SetAsGameUIWorkspace(wkInfo);
                        FullUpdateFlagStorage.Enable(wkInfo);
                    }

                    RepositoryInfo repInfo;

                    // A workspace whose repository cannot be resolved is still kept, with a null
                    // repository.
                    if (!GetWorkspaceRepositoryInfo.TryGet(wkInfo, out repInfo))
                    {
                        mLog.InfoFormat("Workspace {0} repository cannot be resolved", wkInfo.Id);
                        repInfo = null;
                    }

                    result.Add(new DriveWorkspaceInfo(
                        wkInfo,
                        repInfo,
                        NewChangesInWk.Build(wkInfo, new BuildWorkspacekIsRelevantNewChange()),
                        System.DateTime.MinValue, //lastWriteTimeUtc
                        initialChangeset,
                        UvcsConnectionSnapshot.Store.Read(wkInfo)));
                }
                catch (System.Exception ex)
                {
                    mLog.ErrorFormat(
                        "Discarded workspace {0}. It cannot be read from disk. Error:{1}{2}{3}",
                        wkInfo.Id,
                        ex.Message, 
                        System.Environment.NewLine, 
                        ex.StackTrace);

                    // Any failure while reading a workspace also deletes it, so it is not left
                    // behind on disk.
                    TryDeleteWorkspace(wkInfo, wkHandler);
                }
            }

            return result;
        }

        private static void TryDeleteWorkspace(
            WorkspaceInfo wk, 
            IWorkspaceHandler workspaceHandler)
        {
            // Deletion errors are only logged, so one failed delete never stops the loop in
            // FromDisk.
            try
            {
                workspaceHandler.DeleteWorkspace(wk, false);
            }
            catch (System.Exception ex)
            {
                mLog.ErrorFormat(
                    "Workspace {0} cannot be deleted. Error:{1}{2}{3}",
                    wk.Id, ex.Message,
                    System.Environment.NewLine,
                    ex.StackTrace);
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("CloudDrive");
    }
}
