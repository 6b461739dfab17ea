/*
 * Holds the current sync stage and the issues of each workspace, guarding both with a single lock.
 * Each stage setter replaces the whole WorkspaceProgress snapshot under that lock: stage,
 * organization name and workspace path, plus the upload status while uploading or the update
 * progress while downloading, with the other cleared. Issues are keyed by WorkspaceInfo. A
 * workspace with no issues is removed instead of stored, and UpdateWorkspaces drops entries for
 * workspaces no longer in the given set. Readers get copies taken under the lock: struct copies of
 * the snapshot, whose referenced objects are still shared, and a sorted list copy of the issues.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime;
using Codice.Client.Commands;
using Codice.Client.GameUI.Checkin;
using Codice.CM.Common;
using Codice.LogWrapper;

namespace CloudDrive
{
    internal class SyncStatus
    {
        /// <summary>
        /// Waiting has no workspace, so the organization name and path become null.
        /// </summary>
        internal void SetWaitingStage()
        {
            lock (mLock)
            {
                SetStageWithoutOperation(
                    Stage.Waiting,
                    null,
                    null);
            }
        }

        internal void SetSearchingLocalChangesStage(
            string organizationName,
            string wkPath)
        {
            lock (mLock)
            {
                SetStageWithoutOperation(
                    Stage.SearchingLocalChanges,
                    organizationName,
                    wkPath);
            }
        }

        internal void SetCalculatingRemoteChangesStage(
            string organizationName,
            string wkPath)
        {
            lock (mLock)
            {
                SetStageWithoutOperation(
                    Stage.CalculatingIncomingChanges,
                    organizationName,
                    wkPath);
            }
        }

        /// <summary>
        /// Each call creates a new ProgressData from the local DateTime.Now, replacing the one from
        /// any earlier call.
        /// </summary>
        internal void SetUploadingStage(
            string organizationName,
            string wkPath,
            CheckinOperation checkinOperation,
            CheckinProgress checkinProgress)
        {
            lock (mLock)
            {
                mWorkspaceProgress.Stage = Stage.Uploading;
                mWorkspaceProgress.OrganizationName = organizationName;
                mWorkspaceProgress.WkPath = wkPath;
                mWorkspaceProgress.UploadStatus = new UploadStatus(
                    checkinOperation,
                    checkinProgress,
                    new ProgressData(DateTime.Now));
                // Clearing the update progress keeps a stale download from counting as a running
                // operation.
                mWorkspaceProgress.UpdateProgress = null;
            }
        }

        internal void SetDownloadingStage(
            string organizationName,
            string wkPath,
            UpdateProgress updateProgress)
        {
            lock (mLock)
            {
                mWorkspaceProgress.Stage = Stage.Downloading;
                mWorkspaceProgress.OrganizationName = organizationName;
                mWorkspaceProgress.WkPath = wkPath;
                mWorkspaceProgress.UpdateProgress = updateProgress;
                // Downloading carries only the update progress. Passing a null updateProgress
                // leaves IsOperationRunning false, even in this stage.
                mWorkspaceProgress.UploadStatus = UploadStatus.Empty;
            }
        }

        /// <summary>
        /// Only removes entries, never adds them. Membership depends on WorkspaceInfo's own
        /// equality and hash code.
        /// </summary>
        internal void UpdateWorkspaces(
            HashSet<WorkspaceInfo> wkInfos)
        {
            lock (mLock)
            {
                for (int i = mSyncIssuesByWorkspace.Count - 1; i >= 0; i--)
                {
                    WorkspaceInfo wkInfo = mSyncIssuesByWorkspace.ElementAt(i).Key;

                    if (wkInfos.Contains(wkInfo))
                        continue;

                    mSyncIssuesByWorkspace.Remove(wkInfo);
                }
            }
        }

        /// <summary>
        /// An issues value with a count of zero deletes the entry. The dictionary therefore holds
        /// only workspaces with issues, and its Count is what GetCurrentProgress reports.
        /// </summary>
        internal void UpdateWorkspaceSyncIssues(
            WorkspaceInfo wkInfo,
            WorkspaceSyncIssues wkSyncIssues)
        {
            lock (mLock)
            {
                if (!wkSyncIssues.HasIssues())
                {
                    mSyncIssuesByWorkspace.Remove(wkInfo);
                    return;
                }

                mSyncIssuesByWorkspace[wkInfo] = wkSyncIssues;
            }
        }

        internal bool IsOperationRunning()
        {
            lock (mLock)
            {
                return mWorkspaceProgress.IsOperationRunning();
            }
        }

        /// <summary>
        /// Progress is built inside the lock, so the snapshot it copies is consistent, and later
        /// setter calls do not change it.
        /// </summary>
        internal Progress GetCurrentProgress()
        {
            lock (mLock)
            {
                return new Progress(
                    mSyncIssuesByWorkspace.Count,
                    mWorkspaceProgress);
            }
        }

        /// <summary>
        /// The list is copied under the lock and sorted outside it; the sort touches only this
        /// private copy, so the lock is held briefly.
        /// </summary>
        internal List<KeyValuePair<WorkspaceInfo, WorkspaceSyncIssues>> GetWorkspaceSyncIssues()
        {
            List<KeyValuePair<WorkspaceInfo, WorkspaceSyncIssues>> result;

            lock (mLock)
            {
                result = mSyncIssuesByWorkspace.ToList();
            }

            result.Sort(mWorkspaceSyncIssuesWkPathComparer);
            return result;
        }

        /// <summary>
        /// Does not take mLock itself; every caller above holds it.
        /// </summary>
        void SetStageWithoutOperation(
            Stage stage,
            string organizationName,
            string wkPath)
        {
            mWorkspaceProgress.Stage = stage;
            mWorkspaceProgress.OrganizationName = organizationName;
            mWorkspaceProgress.WkPath = wkPath;
            mWorkspaceProgress.UploadStatus = UploadStatus.Empty;
            mWorkspaceProgress.UpdateProgress = null;
        }

        object mLock = new object();

        WorkspaceProgress mWorkspaceProgress = new WorkspaceProgress();
        Dictionary<WorkspaceInfo, WorkspaceSyncIssues> mSyncIssuesByWorkspace =
            new Dictionary<WorkspaceInfo, WorkspaceSyncIssues>();

        static readonly WorkspaceSyncIssuesWkPathComparer mWorkspaceSyncIssuesWkPathComparer =
            new WorkspaceSyncIssuesWkPathComparer();

        internal enum Stage
        {
            Waiting,
            CalculatingIncomingChanges,
            Downloading,
            SearchingLocalChanges,
            Uploading
        }

        /// <summary>
        /// Upload details for the Uploading stage. Empty has all three fields null and stands for
        /// no upload.
        /// </summary>
        internal struct UploadStatus
        {
            internal readonly CheckinOperation CheckinOperation;
            internal readonly CheckinProgress CheckinProgress;
            internal readonly ProgressData ProgressData;

            internal static readonly UploadStatus Empty = new UploadStatus(
                null, null, null);

            internal UploadStatus(
                CheckinOperation checkinOperation,
                CheckinProgress checkinProgress,
                ProgressData progressData)
            {
                CheckinOperation = checkinOperation;
                CheckinProgress = checkinProgress;
                ProgressData = progressData;
            }

            internal bool IsEmpty()
            {
                // Empty's fields are all null, so this tests each field against null.
                // SetUploadingStage always passes a new ProgressData, which makes its status
                // non-empty.
                return CheckinOperation == Empty.CheckinOperation &&
                    CheckinProgress == Empty.CheckinProgress &&
                    ProgressData == Empty.ProgressData;
            }
        }

        /// <summary>
        /// Snapshot returned to readers: the number of workspaces with issues and a copy of the
        /// current stage.
        /// </summary>
        internal struct Progress
        {
            internal readonly int WorkspaceWithSyncIssuesCount;
            internal readonly WorkspaceProgress WorkspaceProgress;

            internal Progress(
                int workspaceWithSyncIssuesCount,
                WorkspaceProgress workspaceProgress)
            {
                WorkspaceWithSyncIssuesCount = workspaceWithSyncIssuesCount;
                WorkspaceProgress = workspaceProgress;
            }
        }

        internal struct WorkspaceProgress
        {
            internal string OrganizationName;
            internal string WkPath;
            internal Stage Stage;
            internal UploadStatus UploadStatus;
            internal UpdateProgress UpdateProgress;

            internal bool IsOperationRunning()
            {
                // The Stage value is not consulted; only the presence of update progress or of
                // upload data counts.
                return UpdateProgress != null || !UploadStatus.IsEmpty();
            }

            /// <summary>
            /// Returns null when no update progress is set; otherwise returns the formatted text
            /// and percent from GetDownloadProgressData.
            /// </summary>
            internal PlasticGui.WorkspaceWindow.ProgressData GetDownloadStatus()
            {
                if (UpdateProgress == null)
                    return null;

                return GetDownloadProgressData.FromUpdateProgress(UpdateProgress);
            }
        }

        /// <summary>
        /// Issues for one workspace: either a single monitor issue or lists of download and upload
        /// errors. The constructor is private, so values come only from the two factories or from
        /// default(WorkspaceSyncIssues), which has no issues.
        /// </summary>
        internal struct WorkspaceSyncIssues
        {
            internal readonly DateTime LastUpdateTimeUtc;
            internal readonly ErrorMessage MonitorIssue;
            internal readonly List<ErrorMessage> DownloadIssues;
            internal readonly List<ErrorMessage> UploadIssues;

            internal bool HasIssues()
            {
                return GetIssuesCount() > 0;
            }

            internal bool HasMonitorIssue()
            {
                return MonitorIssue != null;
            }

            internal bool HasDownloadIssues()
            {
                return GetDownloadIssuesCount() > 0;
            }

            internal bool HasUploadIssues()
            {
                return GetUploadIssuesCount() > 0;
            }

            /// <summary>
            /// A monitor issue counts as exactly one and hides any list issues: a monitor issue
            /// plus 3 download errors gives 1.
            /// </summary>
            internal int GetIssuesCount()
            {
                if (MonitorIssue != null)
                    return 1;

                return GetDownloadIssuesCount() + GetUploadIssuesCount();
            }

            internal static WorkspaceSyncIssues BuildForMonitorIssue(
                DateTime lastUpdateTimeUtc,
                ErrorMessage monitorIssue)
            {
                return new WorkspaceSyncIssues(lastUpdateTimeUtc, monitorIssue, null, null);
            }

            /// <summary>
            /// Sorts the caller's lists in place by Path, ignoring case, and keeps references to
            /// them, so later changes to those lists show up in this value. If both lists are null
            /// or empty, the result has no lists; its HasIssues is false, and
            /// UpdateWorkspaceSyncIssues then removes the workspace.
            /// </summary>
            internal static WorkspaceSyncIssues BuildForOperationIssues(
                DateTime lastUpdateTimeUtc,
                List<ErrorMessage> downloadIssues,
                List<ErrorMessage> uploadIssues)
            {
                bool hasDownloadIssues = downloadIssues != null && downloadIssues.Count > 0;
                bool hasUploadIssues = uploadIssues != null && uploadIssues.Count > 0;

                if (!hasDownloadIssues && !hasUploadIssues)
                    return new WorkspaceSyncIssues(lastUpdateTimeUtc, null, null, null);

                if (hasDownloadIssues)
                    downloadIssues.Sort(mPathComparer);

                if (hasUploadIssues)
                    uploadIssues.Sort(mPathComparer);

                return new WorkspaceSyncIssues(
                    lastUpdateTimeUtc, null, downloadIssues, uploadIssues);
            }

            WorkspaceSyncIssues(
                DateTime lastUpdateTimeUtc,
                ErrorMessage monitorIssue,
                List<ErrorMessage> downloadIssues,
                List<ErrorMessage> uploadIssues)
            {
                LastUpdateTimeUtc = lastUpdateTimeUtc;
                MonitorIssue = monitorIssue;
                DownloadIssues = downloadIssues;
                UploadIssues = uploadIssues;
            }

            int GetDownloadIssuesCount()
            {
                if (DownloadIssues == null)
                    return 0;

                return DownloadIssues.Count;
            }

            int GetUploadIssuesCount()
            {
                if (UploadIssues == null)
                    return 0;

                return UploadIssues.Count;
            }

            class ErrorMessagePathComparer : IComparer<ErrorMessage>
            {
                int IComparer<ErrorMessage>.Compare(ErrorMessage x, ErrorMessage y)
                {
                    // Invariant-culture, case-insensitive comparison of Path; both messages must
                    // be non-null.
                    return string.Compare(x.Path, y.Path, StringComparison.InvariantCultureIgnoreCase);
                }
            }

            static readonly ErrorMessagePathComparer mPathComparer =
                new ErrorMessagePathComparer();
        }

        /// <summary>
        /// Turns an UpdateProgress into status text, a progress bar percent and a detail line about
        /// the item being downloaded.
        /// </summary>
        static class GetDownloadProgressData
        {
            internal static PlasticGui.WorkspaceWindow.ProgressData FromUpdateProgress(
                UpdateProgress progress)
            {
                PlasticGui.WorkspaceWindow.ProgressData result =
                    new PlasticGui.WorkspaceWindow.ProgressData();

                // Null input gives empty status and details, and ProgressValue is not set.
                if (progress == null)
                {
                    result.Status = string.Empty;
                    result.Details = string.Empty;
                    return result;
                }

                // Sizes are formatted by SizeConverter; file counts are shown as plain numbers.
                result.Status = string.Format(
                    "Downloaded {0} of {1} ({2} of {3} files to download)",
                    Codice.Client.Common.SizeConverter.ConvertToSizeString(progress.DownloadedSize),
                    Codice.Client.Common.SizeConverter.ConvertToSizeString(progress.SizeToDownload),
                    progress.DownloadedFiles,
                    progress.FilesToDownload);

                // The percent comes from downloaded bytes over total bytes, not from file counts.
                result.ProgressValue = PlasticGui.WorkspaceWindow.GetProgressBarPercent.ForTransfer(
                    progress.DownloadedSize,
                    progress.SizeToDownload);

                if (string.IsNullOrEmpty(progress.CurrentFile))
                {
                    result.Details = string.Empty;
                    return result;
                }

                // A rooted CurrentFile is a single file and is shown by name only, so 'C:\w\a.txt'
                // becomes 'Downloading file a.txt (...)'. Any other text is inserted as the file
                // count of a block, so '12' becomes 'Downloading block of 12 files (...)'.
                if (System.IO.Path.IsPathRooted(progress.CurrentFile))
                {
                    result.Details = string.Format(
                        "Downloading file {0} ({1})",
                        System.IO.Path.GetFileName(progress.CurrentFile),
                        Codice.Client.Common.SizeConverter.ConvertToSizeString(progress.CurrentSize));
                    return result;
                }

                result.Details = string.Format(
                    "Downloading block of {0} files ({1})",
                    progress.CurrentFile,
                    Codice.Client.Common.SizeConverter.ConvertToSizeString(progress.CurrentSize));
                return result;
            }
        }

        /// <summary>
        /// Orders issue entries by workspace client path, ignoring case, for
        /// GetWorkspaceSyncIssues.
        /// </summary>
        class WorkspaceSyncIssuesWkPathComparer :
            IComparer<KeyValuePair<WorkspaceInfo, WorkspaceSyncIssues>>
        {
            int IComparer<KeyValuePair<WorkspaceInfo, WorkspaceSyncIssues>>.Compare(
                KeyValuePair<WorkspaceInfo, WorkspaceSyncIssues> x,
                KeyValuePair<WorkspaceInfo, WorkspaceSyncIssues> y)
            {
                return string.Compare(x.Key.ClientPath, y.Key.ClientPath, StringComparison.InvariantCultureIgnoreCase);
            }
        }
    }
}
