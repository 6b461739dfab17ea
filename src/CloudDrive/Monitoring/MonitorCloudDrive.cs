/*
 * Keeps the drive folder in sync on its own background thread. Run loads the drive workspaces from
 * disk, then repeats a round every 200 ms until cancelled. Each round refreshes the server set
 * when its period expires and sends the organization names to the tray on the UI thread. It then
 * takes any pending workspace link, updates the workspace list (telling syncStatus when it
 * changed) and syncs the content of each workspace whose repository is resolved. The workspace
 * list, the server set and the per-server list timestamps persist between rounds. However the loop
 * ends, the watchers of the loaded workspaces are disposed and finishedEvent is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Avalonia.Threading;

using Codice.Client.Common;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Responses;
using Codice.CM.Common;
using Codice.LogWrapper;

using PlasticGui;

namespace CloudDrive.Monitoring
{
    /// <summary>
    /// The sync loop: on a background thread, until the token is cancelled, it keeps the drive
    /// workspaces in step with the organizations' workspace shares and syncs each workspace's
    /// content, then sets the finished event.
    /// </summary>
    internal static class MonitorCloudDrive
    {
        /// <summary>
        /// The tray side of the loop; UpdateOrganizations is always called through the UI
        /// dispatcher.
        /// </summary>
        internal interface IAppTrayIcon
        {
            void UpdateOrganizations(List<string> organizations);
            void PauseSyncing();
        }

        /// <summary>
        /// Asked once per round; on a null result no workspace is opened that round.
        /// </summary>
        internal interface IOpenWorkspaceLinkToProcess
        {
            OpenWorkspaceLinkToProcess.Workspace ProcessWorkspace();
        }

        /// <summary>
        /// The tray icon may be null (no tray): the organizations are then not handed on.
        /// </summary>
        internal static void Start(
            string cloudDrivePath,
            TimeSpan updateOrganizationsPeriod,
            TimeSpan updateWorkspaceListPeriod,
            TimeSpan updateWorkspaceContentPeriod,
            CancellationToken cancelToken,
            IAppTrayIcon appTrayIcon,
            IOpenWorkspaceLinkToProcess openWorkspaceLinkToProcess,
            SyncStatus syncStatus,
            ManualResetEventSlim finishedEvent)
        {
            // Start returns at once; the caller learns the loop has ended through finishedEvent.
            Thread thread = new Thread(() => Run(
                cloudDrivePath,
                updateOrganizationsPeriod,
                updateWorkspaceListPeriod,
                updateWorkspaceContentPeriod,
                cancelToken,
                appTrayIcon,
                openWorkspaceLinkToProcess,
                syncStatus,
                finishedEvent));

            thread.Name = "MonitorCloudDrive";
            // A background thread does not keep the process alive at exit.
            thread.IsBackground = true;
            thread.Start();
        }

        static void Run(
            string cloudDrivePath,
            TimeSpan updateOrganizationsPeriod,
            TimeSpan updateWorkspaceListPeriod,
            TimeSpan updateWorkspaceContentPeriod,
            CancellationToken cancelToken,
            IAppTrayIcon appTrayIcon,
            IOpenWorkspaceLinkToProcess openWorkspaceLinkToProcess,
            SyncStatus syncStatus,
            ManualResetEventSlim finishedEvent)
        {
            // Declared outside the try so the finally can dispose whatever was loaded.
            List<DriveWorkspaceInfo> driveWks = null;

            try
            {
                driveWks = LoadCloudDriveWorkspaces.FromDisk(cloudDrivePath, cancelToken);

                // Nothing is monitored then, but the finally still sets finishedEvent.
                if (driveWks == null)
                    return;

                // Null only before the first round; the MinValue timestamp makes the first period
                // check true, so the servers are known before UpdateWorkspaces first runs.
                HashSet<string> cloudServers = null;
                DateTime organizationsLastUpdateTimeUtc = DateTime.MinValue;
                // Owned by UpdateWorkspaces.Update across rounds; the server names are matched
                // regardless of case.
                Dictionary<string, DateTime> drivesLastUpdateTimeUtcByCloudServer =
                    new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

                while (!cancelToken.IsCancellationRequested)
                {
                    // For example, with a 10-minute period and a refresh at 12:00, rounds until
                    // just after 12:10 reuse the same server set.
                    if (DateTime.UtcNow - organizationsLastUpdateTimeUtc > updateOrganizationsPeriod)
                    {
                        cloudServers = GetCloudServers(driveWks);
                        organizationsLastUpdateTimeUtc = DateTime.UtcNow;
                        UpdateOrganizations(appTrayIcon, cloudServers);
                    }

                    OpenWorkspaceLinkToProcess.Workspace workspaceToOpen =
                        openWorkspaceLinkToProcess.ProcessWorkspace();

                    // Called every round: each organization's list is refreshed once its own list
                    // period has expired (or it holds the workspace to open), and the workspaces
                    // of organizations no longer listed are removed.
                    if (UpdateWorkspaces.Update(
                            driveWks,
                            cloudServers,
                            drivesLastUpdateTimeUtcByCloudServer,
                            cloudDrivePath,
                            updateWorkspaceListPeriod,
                            workspaceToOpen,
                            cancelToken))
                    {
                        // Gets a new set only when Update reports a change, so unchanged rounds
                        // cost nothing here.
                        syncStatus.UpdateWorkspaces(
                            new HashSet<WorkspaceInfo>(driveWks.Select(d => d.WorkspaceInfo)));
                    }

                    foreach (DriveWorkspaceInfo driveWk in driveWks)
                    {
                        // Checked between workspaces so that a long pass stops at the next
                        // workspace once cancelled.
                        if (cancelToken.IsCancellationRequested)
                            break;

                        // Its repository is resolved by a later list update.
                        if (driveWk.RepositoryInfo == null)
                            continue;

                        // Monitor compares the workspace's last update time with the content
                        // period and may do nothing this round.
                        MonitorCloudDriveWorkspace.Monitor(
                            driveWk, updateWorkspaceContentPeriod, workspaceToOpen, syncStatus, cancelToken);
                    }

                    // A drive link's workspace opens once its list and its content are synced.
                    if (workspaceToOpen != null && Directory.Exists(workspaceToOpen.WorkspacePath))
                        FileSystemOperation.OpenInExplorer(workspaceToOpen.WorkspacePath);

                    // Returns at once when the token is cancelled, so the loop ends without
                    // waiting out the interval.
                    cancelToken.WaitHandle.WaitOne(LOOP_INTERVAL);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends monitoring for good; it is only logged.
                mLog.ErrorFormat("Error monitoring Cloud Drive: {0}{1}{2}",
                    ex.Message, Environment.NewLine, ex.StackTrace);
            }
            finally
            {
                // Each watcher is disposed here, even after an error.
                if (driveWks != null)
                    driveWks.ForEach(d => d.NewChangesInWorkspace.Dispose());

                // Set last, so a waiter sees the watchers already disposed.
                finishedEvent.Set();
            }
        }

        /// <summary>
        /// The servers to sync: the one client.conf names, the user's cloud servers that the web
        /// services list, and those of the registered workspaces, so a workspace is never dropped
        /// for want of its server.
        /// </summary>
        static HashSet<string> GetCloudServers(List<DriveWorkspaceInfo> driveWks)
        {
            // Case-insensitive, so one server written in two casings is kept once.
            HashSet<string> result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            string server = ClientConfig.Get().GetWorkspaceServer();
            if (!string.IsNullOrEmpty(server))
                result.Add(server);

            // When the web call fails, this adds nothing and the other sources still count.
            result.UnionWith(GetUserCloudServers());

            foreach (DriveWorkspaceInfo driveWk in driveWks)
            {
                // Workspaces whose repository is unresolved add no server.
                if (driveWk.RepositoryInfo != null)
                    result.Add(driveWk.RepositoryInfo.Server);
            }

            return result;
        }

        static List<string> GetUserCloudServers()
        {
            IPlasticWebRestApi restApi = new PlasticWebRestApi();
            // The token is built from the current user name with a null password.
            restApi.SetToken(BuildWebApiToken.FromUserPassword(UserInfo.Get().GetCurrentUserName(), null));

            OrganizationsResponse response = restApi.GetCloudServers();

            if (response.Error == null)
                return response.CloudServers;

            mLog.WarnFormat("Cannot get the cloud servers: {0}", response.Error.Message);
            return new List<string>();
        }

        static void UpdateOrganizations(IAppTrayIcon appTrayIcon, HashSet<string> cloudServers)
        {
            if (appTrayIcon == null)
                return;

            // Two servers of the same organization yield one name, and servers with no
            // organization name are dropped.
            List<string> organizations = cloudServers
                .Select(ServerOrganizationParser.GetOrganizationFromServer)
                .Where(organization => !string.IsNullOrEmpty(organization))
                .Distinct()
                .ToList();

            // The list is built on the loop thread; only the tray call runs on the UI thread.
            Dispatcher.UIThread.Post(() => appTrayIcon.UpdateOrganizations(organizations));
        }

        /// <summary>
        /// The pause between rounds.
        /// </summary>
        static readonly TimeSpan LOOP_INTERVAL = TimeSpan.FromMilliseconds(200);

        static readonly ILog mLog = LogManager.GetLogger("CloudDrive");
    }
}
