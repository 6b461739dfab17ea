/*
 * Handles three ways a user asks to open the drive: the tray icon, a drive link and a workspace
 * link. Each first records a feature-use event. The tray and drive-link cases open a folder in the
 * file manager directly. The workspace-link case hands the workspace to OpenWorkspaceLinkToProcess
 * for the monitor to take. If syncing is paused, it first asks the user whether to resume.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;

using AppUiFramework;
using PlasticGui;
using PlasticGui.EventTracking;

namespace CloudDrive
{
    internal static class OpenCloudDriveFolder
    {
        internal static void FromAppTrayIcon(string cloudDrivePath)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "open drive folder");

            List<WorkspaceInfo> workspaces = WorkspaceDataStore.Get().GetWorkspaces();

            // With exactly one workspace, that workspace's folder opens. With none or several, the
            // drive root opens.
            FileSystemOperation.OpenInExplorer(
                workspaces.Count == 1 ? workspaces[0].ClientPath : cloudDrivePath);
        }

        internal static void FromOpenDriveLink(string cloudDrivePath)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "click open cloud drive link");

            FileSystemOperation.OpenInExplorer(cloudDrivePath);
        }

        internal static void FromOpenWorkspaceLink(
            string cloudDrivePath,
            bool isSyncingPaused,
            CloudDriveLink.Workspace workspace,
            OpenWorkspaceLinkToProcess openWorkspaceLinkToProcess,
            Action resumeSyncingAction)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "click open cloud drive link");

            // The workspace path is <drive>/<organization>/<workspace>.
            var openWk = new OpenWorkspaceLinkToProcess.Workspace(
                workspace.OrganizationName,
                workspace.WorkspaceName,
                Path.Combine(
                    cloudDrivePath,
                    workspace.OrganizationName,
                    workspace.WorkspaceName));

            // While syncing is running, the link is only queued and nothing opens here.
            if (!isSyncingPaused)
            {
                openWorkspaceLinkToProcess.SetWorkspace(openWk);
                return;
            }

            if (!UserWantsToResumeSyncing(openWk.WorkspaceName))
            {
                // Declining leaves syncing paused. The folder opens only if it already exists on
                // disk; otherwise nothing happens.
                if (Directory.Exists(openWk.WorkspacePath))
                    FileSystemOperation.OpenInExplorer(openWk.WorkspacePath);
                return;
            }

            // Queued before syncing resumes, so the workspace is already pending when the monitor
            // runs again.
            openWorkspaceLinkToProcess.SetWorkspace(openWk);
            resumeSyncingAction();
        }

        static bool UserWantsToResumeSyncing(string workspaceName)
        {
            return GuiMessage.ShowYesNoQuestion(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ResumeSyncingTitle),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ResumeSyncingWorkspaceMessage,
                    workspaceName));
        }
    }
}
