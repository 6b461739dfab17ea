/*
 * Builds plain-text reports of one workspace's sync issues, plus the name and count strings used
 * for the same workspace elsewhere. BuildReport writes a header line with the workspace name, how
 * long ago the workspace was last updated and its issue count. After the header it writes either
 * the monitor issue or the download and upload issue lists. A monitor issue takes precedence: when
 * one is present, the download and upload lists are left out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using Codice.CM.Common;
using Codice.Client.Common;

using PlasticGui;

using static CloudDrive.SyncStatus;

namespace CloudDrive.TrayApp.SyncIssues
{
    static class BuildSyncIssuesReport
    {
        internal static string BuildReport(
            string wkPath,
            WorkspaceSyncIssues workspaceSyncIssues,
            bool hasMultipleOrganizations)
        {
            var result = new StringBuilder();

            result.AppendLine(GetWorkspaceHeaderText(wkPath,
                workspaceSyncIssues, hasMultipleOrganizations));

            if (workspaceSyncIssues.HasMonitorIssue())
            {
                result.AppendLine(GetMonitorIssueText(workspaceSyncIssues.MonitorIssue));
                return result.ToString();
            }

            // Download issues are listed before upload issues, each under its own header line that
            // carries the count.
            if (workspaceSyncIssues.HasDownloadIssues())
            {
                AppendOperationIssues(
                    PlasticLocalization.GetString(PlasticLocalization.Name.SyncViewDownloadIssuesHeader),
                    workspaceSyncIssues.DownloadIssues, result);
            }

            if (workspaceSyncIssues.HasUploadIssues())
            {
                AppendOperationIssues(
                    PlasticLocalization.GetString(PlasticLocalization.Name.SyncViewUploadIssuesHeader),
                    workspaceSyncIssues.UploadIssues, result);
            }

            return result.ToString();
        }

        /// <summary>
        /// Example: "/w/acme/docs" gives "docs", or "acme/docs" when there are several
        /// organizations, the parent folder name standing in as the organization.
        /// </summary>
        internal static string GetWorkspaceHeaderName(
            string wkPath,
            bool hasMultipleOrganizations)
        {
            string result = Path.GetFileName(wkPath);

            if (!hasMultipleOrganizations)
                return result;

            // we build the name as organization + '/' + wkname
            return Path.GetFileName(Path.GetDirectoryName(wkPath)) + "/" + result;
        }

        /// <summary>
        /// Converts the UTC time to local before building the relative-time text. That text is
        /// lowercased so it reads inside the localized sentence, and the issue-count text follows
        /// after a space.
        /// </summary>
        internal static string GetWorkspaceSyncDetails(
            DateTime lastUpdateTimeUtc,
            int issuesCount)
        {
            string agoText = PlasticLocalization.GetString(PlasticLocalization.Name.SyncViewIssueLastUpdateMessage,
                Time.GetTimeAgoString(lastUpdateTimeUtc.ToLocalTime()).ToLower());

            return string.Format(
                "{0} {1}",
                agoText,
                GetSyncIssuesDetails(issuesCount));
        }

        /// <summary>
        /// One issue uses the singular message; every other count, zero included, uses the plural
        /// message with the number filled in.
        /// </summary>
        internal static string GetSyncIssuesDetails(int issuesCount)
        {
            if (issuesCount == 1)
                return PlasticLocalization.GetString(PlasticLocalization.Name.SyncViewIssueDetails);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.SyncViewIssuesDetails, issuesCount);
        }

        /// <summary>
        /// Each issue takes two lines: "  - " plus its path, then four spaces plus its error text,
        /// so the error sits indented under the path.
        /// </summary>
        static void AppendOperationIssues(
            string operationText, List<ErrorMessage> syncIssues, StringBuilder result)
        {
            result.AppendLine(GetOperationIssuesHeaderText(operationText, syncIssues.Count));

            foreach (ErrorMessage issue in syncIssues)
            {
                result.AppendLine("  - " +
                                  issue.Path +
                                  Environment.NewLine +
                                  "    " +
                                  issue.Error);
            }
        }

        static string GetWorkspaceHeaderText(
            string wkPath,
            WorkspaceSyncIssues workspaceSyncIssues,
            bool hasMultipleOrganizations)
        {
            return GetWorkspaceHeaderName(wkPath, hasMultipleOrganizations)
                + " - " + GetWorkspaceSyncDetails(
                    workspaceSyncIssues.LastUpdateTimeUtc,
                    workspaceSyncIssues.GetIssuesCount());
        }

        /// <summary>
        /// A monitor issue is written as its error text alone, without a path.
        /// </summary>
        static string GetMonitorIssueText(ErrorMessage monitorIssue)
        {
            return "- " + monitorIssue.Error;
        }

        static string GetOperationIssuesHeaderText(string operationText, int numIssues)
        {
            return "- " + operationText + " " + GetSyncIssuesDetails(numIssues);
        }
    }
}
