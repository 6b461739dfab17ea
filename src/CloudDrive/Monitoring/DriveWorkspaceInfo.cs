using System;

using Codice.Client.Common.FsNodeReaders;
using Codice.CM.Common;

namespace CloudDrive.Monitoring
{
    /// <summary>
    /// A drive workspace as the monitor keeps it between passes: its repository (null until it
    /// can be resolved), its watcher of local changes, when it was last synced, the main-branch
    /// head it was last fully updated to, and its connection snapshot.
    /// </summary>
    internal class DriveWorkspaceInfo
    {
        internal WorkspaceInfo WorkspaceInfo { get; }
        internal RepositoryInfo RepositoryInfo { get; }
        internal NewChangesInWk NewChangesInWorkspace { get; }
        internal DateTime LastUpdateTimeUtc { get; set; }
        internal long LastFullUpdatedChangesetId { get; set; }
        internal UvcsConnectionSnapshot UvcsConnectionSnapshot { get; set; }

        internal DriveWorkspaceInfo(
            WorkspaceInfo workspaceInfo,
            RepositoryInfo repositoryInfo,
            NewChangesInWk newChangesInWorkspace,
            DateTime lastUpdateTimeUtc,
            long lastFullUpdatedChangesetId,
            UvcsConnectionSnapshot uvcsConnectionSnapshot)
        {
            WorkspaceInfo = workspaceInfo;
            RepositoryInfo = repositoryInfo;
            NewChangesInWorkspace = newChangesInWorkspace;
            LastUpdateTimeUtc = lastUpdateTimeUtc;
            LastFullUpdatedChangesetId = lastFullUpdatedChangesetId;
            UvcsConnectionSnapshot = uvcsConnectionSnapshot;
        }
    }
}
