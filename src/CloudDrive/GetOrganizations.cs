/*
 * Collects the distinct organization names of the servers behind the registered workspaces. Each
 * workspace's repository spec gives a server string, and each distinct string is resolved once.
 * Workspaces whose spec, server or resolution is missing are logged and skipped. An exception for
 * one workspace is logged without stopping the rest. Names keep the order in which they are first
 * found.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.Client.Common;
using Codice.LogWrapper;
using PlasticGui;
using PlasticPipe;

namespace CloudDrive
{
    public static class GetOrganizations
    {
        public static List<string> FromWorkspacesConfig()
        {
            List<WorkspaceInfo> workspaces = WorkspaceDataStore.Get().GetWorkspaces();

            // Returns early, so the server resolver is not fetched when there is nothing to
            // resolve.
            if (workspaces.Count == 0)
                return new List<string>(0);

            var plasticServerResolver =
                CmConnection.Get().GetBuildPlasticServer();

            var uniqueServers = new HashSet<string>();

            var organizations = new List<string>();

            foreach (WorkspaceInfo wk in workspaces)
            {
                if (wk == null)
                    continue;

                try
                {
                    RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wk);

                    if (repSpec == null)
                    {
                        mLog.WarnFormat(
                            "Cannot get organization for workspace {0} because the repSpec is null", wk.Id);
                        continue;
                    }

                    if (repSpec.Server == null)
                    {
                        mLog.WarnFormat(
                            "Cannot get organization for workspace {0} because the server is null", wk.Id);
                        continue;
                    }

                    // The server is recorded before it is resolved. A later workspace on the same
                    // server is therefore skipped even when this resolution fails or yields no
                    // organization.
                    if (!uniqueServers.Add(repSpec.Server))
                        continue;

                    PlasticServer plasticServer = plasticServerResolver.FromString(repSpec.Server);

                    if (PlasticServer.Invalid == plasticServer)
                    {
                        mLog.WarnFormat(
                            "Cannot get organization for workspace {0} because the server cannot be resolved", wk.Id);
                        continue;
                    }

                    // A server that has no organization is skipped without a log entry.
                    if (string.IsNullOrEmpty(plasticServer.Organization))
                        continue;

                    // Different server strings can resolve to the same organization, so names are
                    // checked again here.
                    if (!organizations.Contains(plasticServer.Organization))
                        organizations.Add(plasticServer.Organization);
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat(
                        "Get organization for workspace {0} failed. Error:{1}{2}{3}",
                        wk.Id, ex.Message,
                        Environment.NewLine, ex.StackTrace);
                }
            }

            return organizations;
        }

        static readonly ILog mLog = LogManager.GetLogger("CloudDrive");
    }
}
