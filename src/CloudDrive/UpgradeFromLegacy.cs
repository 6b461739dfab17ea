/*
 * Converts a legacy setup with a single workspace into the drive layout: the workspace's old
 * folder becomes the drive root, and the workspace moves into its 'Personal' subfolder. The move
 * happens in two steps, first to a sibling path with a GUID suffix, then into the new root. With
 * no workspaces it returns false and changes nothing. With several workspaces, or when either move
 * fails, it deletes the workspaces involved and returns false.
 */
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

using Codice.LogWrapper;

namespace CloudDrive
{
    internal static class UpgradeFromLegacy
    {
        /// <summary>
        /// cloudDrivePath is set as soon as a single workspace is found and stays set even when a
        /// later step fails, so it is meaningful only when true is returned.
        /// </summary>
        internal static bool Try(out string cloudDrivePath)
        {
            cloudDrivePath = null;

            IWorkspaceHandler wkHandler = CmConnection.Get().GetWorkspaceHandler();
            WorkspaceInfo[] workspaceInfos = wkHandler.GetWorkspaceList();

            if (workspaceInfos == null || workspaceInfos.Length == 0)
                return false;

            if (workspaceInfos.Length != 1)
            {
                mLog.Debug("Multiple workspaces. Upgrade is not possible. Existing workspaces are deleted");

                foreach (WorkspaceInfo wkInfo in workspaceInfos)
                {
                    wkHandler.DeleteWorkspace(wkInfo, false);
                }

                return false;
            }

            WorkspaceInfo existingWkInfo = workspaceInfos[0];

            cloudDrivePath = existingWkInfo.ClientPath;

            if (!MoveWorkspace.Try(
                    existingWkInfo,
                    existingWkInfo.ClientPath + "_" + System.Guid.NewGuid().ToString(),
                    wkHandler,
                    out WorkspaceInfo tempWkInfo))
            {
                mLog.Debug("Existing workspace cannot be upgrade and it's deleted.");

                wkHandler.DeleteWorkspace(existingWkInfo, false);
                return false;
            }

            // Creates the drive root at the original workspace path so the second move has a
            // parent folder.
            System.IO.Directory.CreateDirectory(cloudDrivePath);

            if (!MoveWorkspace.Try(
                    tempWkInfo,
                    System.IO.Path.Combine(cloudDrivePath, "Personal"),
                    wkHandler,
                    out WorkspaceInfo newWkInfo))
            {
                mLog.Debug("Upgrade cannot be completed and the workspace is deleted.");

                wkHandler.DeleteWorkspace(tempWkInfo, false);
                // Besides deleting the workspace entry, this also removes the folder left at the
                // temporary path.
                SafeDirectoryDeleteRecursive.Delete(tempWkInfo.ClientPath);
                return false;
            }

            return true;
        }

        static readonly ILog mLog = LogManager.GetLogger("CloudDrive");
    }
}
