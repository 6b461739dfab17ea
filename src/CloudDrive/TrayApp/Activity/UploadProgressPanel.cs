using System;
using System.IO;

using Codice.Client.Common;
using Codice.Client.GameUI.Checkin;

using PlasticGui.WorkspaceWindow;

namespace CloudDrive.TrayApp.Activity
{
    /// <summary>
    /// Shows one folder's upload progress in the same layout as a download.
    /// </summary>
    internal class UploadProgressPanel : DownloadProgressPanel
    {
        internal void Refresh(
            string organizationName, string wkPath, SyncStatus.UploadStatus uploadStatus)
        {
            Refresh(organizationName, wkPath, BuildProgressData(
                uploadStatus.CheckinProgress, DateTime.Now - uploadStatus.ProgressData.StartTime));
        }

        /// <summary>
        /// For example "Uploaded 1.5 MB of 3 MB (1 of 2 files to upload) - 750 KB/s", and the file
        /// being uploaded as the details.
        /// </summary>
        static ProgressData BuildProgressData(CheckinProgress progress, TimeSpan elapsed)
        {
            long speed = elapsed.TotalSeconds < 1 ? progress.UploadedSize :
                (long)(progress.UploadedSize / elapsed.TotalSeconds);

            return new ProgressData
            {
                Status = string.Format(
                    "Uploaded {0} of {1} ({2} of {3} files to upload) - {4}/s",
                    SizeConverter.ConvertToSizeString(progress.UploadedSize),
                    SizeConverter.ConvertToSizeString(progress.TotalSize),
                    progress.UploadedFiles,
                    progress.TotalFiles,
                    SizeConverter.ConvertToSizeString(speed)),
                ProgressValue = GetProgressBarPercent.ForTransfer(progress.UploadedSize, progress.TotalSize),
                Details = string.IsNullOrEmpty(progress.CurrentFile) ? string.Empty :
                    string.Format("Uploading file {0}", Path.GetFileName(progress.CurrentFile))
            };
        }
    }
}
