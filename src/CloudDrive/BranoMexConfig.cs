/*
 * Holds the three update periods, the drive path and the pause flag; each period starts at its
 * default, so a setting that is absent or invalid in the file leaves that default in place.
 */
using System;

namespace CloudDrive
{
    internal class BranoMexConfig
    {
        internal TimeSpan UpdateOrganizationsPeriod = DEFAULT_UPDATE_ORGANIZATIONS_PERIOD;
        internal TimeSpan UpdateWorkspaceListPeriod = DEFAULT_UPDATE_WORKSPACE_LIST_PERIOD;
        internal TimeSpan UpdateWorkspaceContentPeriod = DEFAULT_UPDATE_WORKSPACE_CONTENT_PERIOD;

        internal string CloudDrivePath;

        internal bool IsSyncingPaused;

        /// <summary>
        /// ToFile compares against these defaults, and a period equal to its default is removed
        /// from the file instead of written.
        /// </summary>
        internal static readonly TimeSpan DEFAULT_UPDATE_ORGANIZATIONS_PERIOD = TimeSpan.FromMinutes(5);
        internal static readonly TimeSpan DEFAULT_UPDATE_WORKSPACE_LIST_PERIOD = TimeSpan.FromSeconds(60);
        internal static readonly TimeSpan DEFAULT_UPDATE_WORKSPACE_CONTENT_PERIOD = TimeSpan.FromSeconds(5);
    }
}
