// Stand-in for the maker's Codice.CM.WorkspaceServer library: the workspaces file (one line a
// workspace: name, path and id, tab-separated, in the user config folder) and the workspace
// metadata folders.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using Codice.Utils;

namespace Codice.CM.WorkspaceServer
{
    public static class WorkspacesFile
    {
        public static void SetName(string name)
        {
            mName = name;
        }

        internal static string GetPath()
        {
            return UserConfigFolder.GetConfigFile(mName);
        }

        static string mName = "plastic.workspaces";
    }

    public static partial class WorkspaceConfigFile
    {
        public static void EnableWorkspaceMetadataOutsideWorkspaceFolder(string baseDir)
        {
            mMetadataBaseDir = baseDir;
        }

        /// <summary>
        /// The metadata folder of a workspace is the prefix, a dash and the workspace id, inside
        /// the base folder; with no base folder (metadata not kept outside the workspaces), the
        /// prefix inside the workspace's folder.
        /// </summary>
        public static string GetMetadataFolderPathForWorkspace(
            WorkspaceInfo wkInfo, string prefix, string baseDir)
        {
            if (baseDir == null)
                return Path.Combine(wkInfo.ClientPath, prefix);

            return Path.Combine(baseDir, prefix + "-" + wkInfo.Id);
        }

        internal static string mMetadataBaseDir;
    }

    public partial class WorkspaceDataStore
    {
        public static WorkspaceDataStore Get()
        {
            return mInstance;
        }

        public List<WorkspaceInfo> GetWorkspaces()
        {
            return ReadWorkspaces(WorkspacesFile.GetPath());
        }

        internal static List<WorkspaceInfo> ReadWorkspaces(string file)
        {
            List<WorkspaceInfo> result = new List<WorkspaceInfo>();

            if (!File.Exists(file))
                return result;

            foreach (string line in File.ReadAllLines(file))
            {
                string[] fields = line.Split('\t');

                if (fields.Length == 3 && Guid.TryParse(fields[2], out Guid id))
                    result.Add(new WorkspaceInfo(fields[0], fields[1], id));
            }

            return result;
        }

        static readonly WorkspaceDataStore mInstance = new WorkspaceDataStore();
    }
}
