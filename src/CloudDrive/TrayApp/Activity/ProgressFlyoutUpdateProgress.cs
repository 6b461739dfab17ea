using System;

namespace CloudDrive.TrayApp.Activity
{
    internal partial class ProgressFlyout
    {
        /// <summary>
        /// Runs on every tick: shows what the sync loop does now, in this order: a download, an
        /// upload, the sync issues, or the stage with nothing running ("up to date" while waiting).
        /// The title and the tray icon follow the running state and the pause flag.
        /// </summary>
        void UpdateProgress(object sender, EventArgs e)
        {
            SyncStatus.Progress progress = mSyncStatus.GetCurrentProgress();
            SyncStatus.WorkspaceProgress workspaceProgress = progress.WorkspaceProgress;

            UpdateState(
                mTitle,
                mAppTrayIcon,
                workspaceProgress.IsOperationRunning(),
                mCancelToken.IsCancellationRequested);

            if (workspaceProgress.UpdateProgress != null)
            {
                ShowDownloadProgressPanel(
                    workspaceProgress.OrganizationName,
                    workspaceProgress.WkPath,
                    workspaceProgress.GetDownloadStatus());
                return;
            }

            if (!workspaceProgress.UploadStatus.IsEmpty())
            {
                ShowUploadProgressPanel(
                    workspaceProgress.OrganizationName,
                    workspaceProgress.WkPath,
                    workspaceProgress.UploadStatus);
                return;
            }

            if (progress.WorkspaceWithSyncIssuesCount > 0)
            {
                ShowSyncIssuesPanel(progress.WorkspaceWithSyncIssuesCount);
                return;
            }

            ShowUpToDatePanel(workspaceProgress.Stage);
        }
    }
}
