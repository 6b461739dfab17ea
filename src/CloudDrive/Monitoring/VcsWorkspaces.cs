/*
 * Keeps the list of monitored workspaces in the other application's "plastic.workspaces" config,
 * which is read and rewritten as a whole through the workspace data store. Registering refuses a
 * workspace whose id is already listed, replaces any entries at the same path, and renames the
 * workspace if its name is taken. The two unregister methods remove entries by path or by id and
 * save only when something was removed.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.Client.Common;
using Codice.LogWrapper;
using PlasticGui;

namespace CloudDrive.Monitoring
{
    internal static class VcsWorkspaces
    {
        internal static WorkspaceInfo ReadVcsWorkspace(string wkPath)
        {
            return WorkspaceDataStore.ReadWorkspaceInfoFromFile(
                VcsWorkspaceFiles.GetWorkspaceFilePath(wkPath),
                wkPath);
        }

        internal static void RegisterVcsWorkspace(WorkspaceInfo wkInfoToRegister)
        {
            string wkPath = wkInfoToRegister.ClientPath;

            List<WorkspaceInfo> wkInfos = ReadExistingVcsWorkspaces();

            // The check for the same id at the same path comes first so that this case logs its
            // own message before the more general id check.
            if (wkInfos.Exists(w => w.Id.Equals(wkInfoToRegister.Id) &&
                PathHelper.IsSamePath(w.ClientPath, wkPath)))
            {
                mLog.WarnFormat(
                    "Cannot register vcs wk '{0}' (id: {1}) since it's already registered.",
                    wkPath, wkInfoToRegister.Id
                );
                return;
            }

            // This rejects an id that is already registered at another path, and it leaves the
            // list unchanged.
            if (wkInfos.Exists(w => w.Id.Equals(wkInfoToRegister.Id)))
            {
                mLog.WarnFormat(
                    "Cannot register vcs wk '{0}' since id '{1}' is already in use.",
                    wkPath, wkInfoToRegister.Id
                );
                return;
            }

            // Entries at the same path but with a different id are removed so that the new
            // workspace replaces them.
            int numberOfPathCollisions = wkInfos.RemoveAll(
                w => PathHelper.IsSamePath(w.ClientPath, wkPath));

            if (numberOfPathCollisions > 0)
            {
                mLog.WarnFormat(
                    "Detected {0} path collisions when registering vcs wk '{1}'.",
                    numberOfPathCollisions, wkPath
                );
            }

            // The name is checked against the list after path collisions are removed, so a name
            // held only by a replaced entry can be reused unchanged.
            wkInfoToRegister.Name = GetUnusedWorkspaceName(
                wkInfoToRegister.Name, wkInfos);
            wkInfos.Add(wkInfoToRegister);
            
            SaveVcsWorkspaces(wkInfos);            
        }

        internal static void UnregisterVcsWorkspace(string wkPath)
        {
            List<WorkspaceInfo> wkInfos = ReadExistingVcsWorkspaces();

            // When no entry matches, the config file is not rewritten.
            if (wkInfos.RemoveAll(w => PathHelper.IsSamePath(w.ClientPath, wkPath)) == 0)
            {
                return;
            }

            SaveVcsWorkspaces(wkInfos);
        }

        internal static void UnregisterVcsWorkspaceById(Guid wkId)
        {
            List<WorkspaceInfo> wkInfos = ReadExistingVcsWorkspaces();

            if (wkInfos.RemoveAll(w => w.Id.Equals(wkId)) == 0)
            {
                return;
            }

            SaveVcsWorkspaces(wkInfos);
        }

        static List<WorkspaceInfo> ReadExistingVcsWorkspaces()
        {
            return WorkspaceDataStore.Get()
                .GetWorkspacesForOtherAppConfig(VcsConfigFileLocation.Get(
                    "plastic.workspaces"));
        }

        static void SaveVcsWorkspaces(List<WorkspaceInfo> wkInfos)
        {
            WorkspaceDataStore.Get().SaveWorkspacesForOtherAppConfig(
                wkInfos, 
                VcsConfigFileLocation.Get("plastic.workspaces"));
        }

        static string GetUnusedWorkspaceName(
            string wkName, List<WorkspaceInfo> wkInfos)
        {
            string result = wkName;
            string suffix = "clouddrive";
            int curTry = 0;

            // Names are compared with string Equals, so case counts and "WK" does not clash with
            // "wk".
            while (wkInfos.Exists(w => w.Name.Equals(result)))
            {
                if (curTry == 0)
                {
                    result = result + "-" + suffix;
                }
                else
                {
                    // Each try starts from the base name: "wk" becomes "wk-clouddrive", then
                    // "wk-clouddrive-1" if both are taken.
                    result = wkName + "-" + suffix + "-" + curTry;
                }

                curTry++;
            }

            return result;
        }

        static readonly ILog mLog = LogManager.GetLogger("CloudDrive");
    }
}
