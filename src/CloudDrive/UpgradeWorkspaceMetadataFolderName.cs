/*
 * Moves workspace metadata folders so that their names use the drive-specific config dir prefix.
 * NeedsUpgrade is true only when the client is configured, no CloudDriveWkConfigDir is set yet,
 * and at least one workspace is stored. Upgrade matches each folder under the base dir to a known
 * workspace by the GUID at the end of its name, then moves it to the path WorkspaceConfigFile
 * computes for that workspace.
 */
using System;
using System.IO;
using System.Linq;

using Codice.Client.Common;

using Codice.CM.Common;
using Codice.CM.WorkspaceServer;

namespace CloudDrive
{
    internal static class UpgradeWorkspaceMetadataFolderName
    {
        internal static bool NeedsUpgrade()
        {
            if (!ClientConfig.IsConfigured())
                return false;

            if (!string.IsNullOrEmpty(ClientConfig.Get().GetClientConfigData().CloudDriveWkConfigDir))
                return false;

            return WorkspaceDataStore.Get().GetWorkspaces().Count > 0;
        }

        internal static void Upgrade(
            string cloudDriveWkConfigDir,
            string workspaceMetadataBaseDir)
        {
            var wkInfos = WorkspaceDataStore.Get().GetWorkspaces();

            foreach (string directory in Directory.GetDirectories(workspaceMetadataBaseDir))
            {
                string dirName = Path.GetFileName(directory);

                // Folders that already carry the prefix are skipped, so running Upgrade again does
                // not move them a second time.
                if (dirName.StartsWith(cloudDriveWkConfigDir))
                    continue;

                // A GUID in its hyphenated form is 32 hex digits plus 4 hyphens, so the last 36
                // characters of the name must parse as one.
                int wkGuidLength = 36;

                if (dirName.Length < wkGuidLength ||
                    !Guid.TryParse(dirName.Substring(dirName.Length - wkGuidLength), out Guid wkGuid))
                {
                    continue;
                }

                WorkspaceInfo wkInfo = wkInfos.Where(w => w.Id.Equals(wkGuid)).FirstOrDefault();

                // Folders whose GUID matches no stored workspace are left where they are.
                if (wkInfo == null)
                    continue;

                string newMetadataDirPath = WorkspaceConfigFile.GetMetadataFolderPathForWorkspace(
                    wkInfo, cloudDriveWkConfigDir, workspaceMetadataBaseDir);

                MoveWithRetries.Move(directory, newMetadataDirPath);
            }
        }
    }
}
