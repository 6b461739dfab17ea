/*
 * Detects and applies changes to a workspace's connection location by comparing file stamps of its
 * workspace file and a local snapshot's name and path. WriteWorkspaceInfo rewrites that file,
 * re-registers the workspace and returns a fresh stamp, which callers can later hand to
 * IsLocallyChanged. ReadWorkspaceInfo reads the name, mapped path and stamp back.
 */
using System;
using System.IO;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

namespace CloudDrive.Monitoring
{
    internal static class UpdateUvcsConnectionLocation
    {
        /// <summary>
        /// Returns true when the file's current stamp differs from the one recorded, such as after
        /// an outside edit.
        /// </summary>
        internal static bool IsLocallyChanged(FileStamp workspaceFileStamp, string uvcsWorkspacePath)
        {
            FileStamp currentWorkspaceFileStamp = new FileStamp(
                VcsWorkspaceFiles.GetWorkspaceFilePath(uvcsWorkspacePath));

            return !workspaceFileStamp.Equals(currentWorkspaceFileStamp);
        }

        internal static bool IsUpdatedOnServer(
            string name,
            string path,
            UvcsConnectionSnapshot localSnapshot)
        {
            // A null snapshot always counts as updated, and paths are compared with '/' as
            // separator.
            return localSnapshot == null
                || localSnapshot.Name != name
                || !PathHelper.IsSamePath(path, localSnapshot.Path, '/');
        }

        internal static FileStamp WriteWorkspaceInfo(WorkspaceInfo uvcsWkInfo)
        {
            // The workspace stays unregistered while its file is rewritten and is registered again
            // only after the new stamp is taken.
            VcsWorkspaces.UnregisterVcsWorkspaceById(uvcsWkInfo.Id);

            string wkFilePath = VcsWorkspaceFiles.GetWorkspaceFilePath(uvcsWkInfo.ClientPath);

            InitWorkspaceConfigDir(Path.GetDirectoryName(wkFilePath));

            Codice.CM.WorkspaceServer.WorkspaceDataStore.WriteWorkspaceInfoToFile(uvcsWkInfo, wkFilePath);

            FileStamp newWorkspaceFileStamp = new FileStamp(wkFilePath);

            VcsWorkspaces.RegisterVcsWorkspace(uvcsWkInfo);

            return newWorkspaceFileStamp;
        }

        private static void InitWorkspaceConfigDir(string wkConfigDirPath)
        {
            DirectoryInfo dir = Directory.CreateDirectory(wkConfigDirPath);
            // Assigning replaces any existing attributes, leaving the directory hidden.
            dir.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
        }

        internal static LocationInfo ReadWorkspaceInfo(
            string uvcsWorkspacePath,
            string driveWkPath)
        {
            WorkspaceInfo wkInfo = VcsWorkspaces.ReadVcsWorkspace(uvcsWorkspacePath);

            FileStamp wkFileStamp = new FileStamp(
                VcsWorkspaceFiles.GetWorkspaceFilePath(uvcsWorkspacePath));

            // The path is derived from uvcsWorkspacePath relative to driveWkPath.
            string cmPath = WorkspacePath.ClientToCM(uvcsWorkspacePath, driveWkPath);

            return new LocationInfo(wkInfo.Name, cmPath, wkFileStamp);
        }

        internal record LocationInfo(
            string Name,
            string Path,
            FileStamp WkFileStamp);
    }
}
