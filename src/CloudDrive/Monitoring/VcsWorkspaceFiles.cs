/*
 * Builds the paths of a regular workspace's metadata files. Each path is the workspace folder,
 * then ".plastic", then a fixed file name, so "/home/u/wk" gives
 * "/home/u/wk/.plastic/plastic.selector". These methods only build paths and never create or read
 * files.
 */
using System;
using System.IO;

namespace CloudDrive.Monitoring
{
    /// <summary>
    /// The files of a regular version-control workspace, in its hidden metadata folder
    /// ".plastic" inside the workspace folder.
    /// </summary>
    internal static class VcsWorkspaceFiles
    {
        internal static string GetWorkspaceFilePath(string wkPath)
        {
            return GetFile(wkPath, "plastic.workspace");
        }

        internal static string GetSelectorFilePath(string wkPath)
        {
            return GetFile(wkPath, "plastic.selector");
        }

        internal static string GetWorkspaceTreeFilePath(string wkPath)
        {
            return GetFile(wkPath, "plastic.wktree");
        }

        internal static string GetChangedTreeFilePath(string wkPath)
        {
            return GetFile(wkPath, "plastic.changes");
        }

        internal static string GetTreeLockFilePath(string wkPath)
        {
            return GetFile(wkPath, "plastic.wktree.lock");
        }

        internal static string GetFullUpdateFlagFilePath(string wkPath)
        {
            return GetFile(wkPath, "plastic.fullupdate");
        }

        /// <summary>
        /// A new temporary file name each call.
        /// </summary>
        internal static string GetTmpFile(string wkPath)
        {
            // The "N" format writes the GUID as 32 hex digits with no hyphens, so each call gives
            // a fresh name in the metadata folder.
            return GetFile(wkPath, "tmp." + Guid.NewGuid().ToString("N"));
        }

        internal static string GetMetadataDirectory(string wkPath)
        {
            return Path.Combine(wkPath, METADATA_DIR);
        }

        static string GetFile(string wkPath, string name)
        {
            return Path.Combine(GetMetadataDirectory(wkPath), name);
        }

        const string METADATA_DIR = ".plastic";
    }
}
