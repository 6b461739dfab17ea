/*
 * Relocates a workspace folder and updates its registration to the new place, keeping the two in
 * step. The folder is moved first and the registration is changed after. Failures are logged and
 * reported as false with a null newWkInfo rather than thrown.
 */
using System;
using System.IO;

using Codice.CM.Common;
using Codice.Client.Commands;

using Codice.LogWrapper;

namespace CloudDrive
{
    internal static class MoveWorkspace
    {
        internal static bool Try(
            WorkspaceInfo wkInfo,
            string newPath,
            IWorkspaceHandler workspaceHandler,
            out WorkspaceInfo newWkInfo)
        {
            try
            {
                // GetDirectoryName returns null for a root path. CreateDirectory then throws, and
                // the method returns false.
                string newPathParentDirectory = Path.GetDirectoryName(newPath);

                if (!Directory.Exists(newPathParentDirectory))
                    Directory.CreateDirectory(newPathParentDirectory);

                // Directory.Move throws if newPath already exists, which leaves the workspace
                // where it was.
                Directory.Move(wkInfo.ClientPath, newPath);

                // If this step throws after the move, the folder is moved back to where the
                // registration still points, and the method returns false.
                try
                {
                    newWkInfo = workspaceHandler.ChangeWorkspaceLocation(wkInfo, newPath);
                }
                catch
                {
                    Directory.Move(newPath, wkInfo.ClientPath);
                    // Rethrown so the outer handler logs the cause and returns false.
                    throw;
                }

                return true;
            }
            catch (Exception ex)
            {
                ILog log = LogManager.GetLogger("CloudDrive");
                log.ErrorFormat(
                    "Workspace cannot be moved from '{0}' to '{1}'. Error:{2}{3}{4}",
                    wkInfo.ClientPath,
                    newPath,
                    ex.Message,
                    Environment.NewLine,
                    ex.StackTrace);

                newWkInfo = null;
                return false;
            }
        }
    }
}
