/*
 * Holds at most one pending workspace from an open link. The link handler and the drive monitor
 * share it under a lock. SetWorkspace replaces whatever is pending, so only the newest unprocessed
 * link survives. ProcessWorkspace takes the workspace and clears it in one step, so each link is
 * handed out once.
 */
using CloudDrive.Monitoring;

namespace CloudDrive
{
    internal class OpenWorkspaceLinkToProcess : MonitorCloudDrive.IOpenWorkspaceLinkToProcess
    {
        internal class Workspace
        {
            internal readonly string OrganizationName;
            internal readonly string WorkspaceName;
            internal readonly string WorkspacePath;

            internal Workspace(
                string organizationName,
                string workspaceName,
                string workspacePath)
            {
                OrganizationName = organizationName;
                WorkspaceName = workspaceName;
                WorkspacePath = workspacePath;
            }
        }

        internal void SetWorkspace(Workspace workspace)
        {
            lock (mLock)
            {
                mWorkspace = workspace;
            }
        }

        /// <summary>
        /// The result is only a snapshot: another thread may take or replace the workspace right
        /// after this returns.
        /// </summary>
        internal bool HasWorkspace()
        {
            lock (mLock)
            {
                return mWorkspace != null;
            }
        }

        Workspace MonitorCloudDrive.IOpenWorkspaceLinkToProcess.ProcessWorkspace()
        {
            lock (mLock)
            {
                if (mWorkspace == null)
                    return null;
                Workspace result = mWorkspace;
                mWorkspace = null;
                return result;
            }
        }

        Workspace mWorkspace;
        object mLock = new object();
    }
}
