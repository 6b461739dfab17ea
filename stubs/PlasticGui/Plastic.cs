// Stand-in for the maker's PlasticGui.Plastic.API entry point and the workspace window's progress
// data: only the members the project calls. Queries and user names are answered by the
// stand-in store.
using System;
using System.Linq;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using Codice.CM.WorkspaceServer;
using PlasticGui.WorkspaceWindow.QueryViews;
using StandInServer;

namespace PlasticGui
{
    public static class Plastic
    {
        public static readonly PlasticAPI API = new PlasticAPI();
    }

    public partial class PlasticAPI
    {
        /// <summary>
        /// Asks the server, through the proxy, for the objects' data. The stand-in serves no
        /// objects: it only checks that the proxy is a server of the store (else whatever answers
        /// there does not support the method) and that the server is known.
        /// </summary>
        public void GetObjectsData(string proxy, string server, RepositoryInfo repInfo,
            LongArray items, EnumDataType[] dataTypes, ULongArray revisions)
        {
            if (StandInAccounts.FindServer(proxy) == null)
                throw new NotSupportedException(string.Format("'{0}' does not support this method.", proxy));

            if (StandInAccounts.FindServer(server) == null)
                throw new Exception(string.Format("The server '{0}' is not available.", server));
        }

        public WorkspaceInfo[] GetAllWorkspacesArray()
        {
            return WorkspaceDataStore.Get().GetWorkspaces().ToArray();
        }

        /// <summary>
        /// The repositories of the server's organization.
        /// </summary>
        public RepositoryInfo[] GetAllRepositories(string server, bool full)
        {
            return StandInRepositories.GetRepositories(ServerOrganizationParser.GetOrganizationFromServer(server))
                .Select(r => new RepositoryInfo(new RepId(r.Id, 0), r.Name, server)).ToArray();
        }

        public BranchInfo GetMainBranch(RepositorySpec repSpec)
        {
            return StandInRepositories.GetMainBranch(RepositoryServer.GetRepository(repSpec));
        }

        /// <summary>
        /// The repository a workspace's selector loads; null when it has no selector.
        /// </summary>
        public RepositorySpec GetRepositorySpec(WorkspaceInfo wkInfo)
        {
            return WorkspaceMetadata.GetSelectorRepSpec(wkInfo);
        }

        /// <summary>
        /// The name of the user or group the server knows by this SEID; the SEID's id when the
        /// server doesn't know it, and empty for none.
        /// </summary>
        public string GetUserName(string server, SEID seid)
        {
            if (seid == null)
                return string.Empty;

            return StandInUsers.GetNameById(seid.Data, seid.IsGroup) ?? seid.Data;
        }

        /// <summary>
        /// The branch the workspace's selector loads ("/main" when it names none), from the
        /// server; null when the workspace has no selector or the server has no such branch.
        /// </summary>
        public BranchInfo GetWorkingBranch(WorkspaceInfo wkInfo)
        {
            RepositorySpec repSpec = GetRepositorySpec(wkInfo);
            string organization = repSpec == null ? null :
                ServerOrganizationParser.GetOrganizationFromServer(repSpec.Server);
            StandInRepositories.Repository repository = organization == null ? null :
                StandInRepositories.FindByName(organization, repSpec.Name);

            if (repository == null)
                return null;

            string branchName = WorkspaceMetadata.GetSelectorBranchName(wkInfo) ?? StandInRepositories.MAIN_BRANCH;
            return branchName == StandInRepositories.MAIN_BRANCH ?
                StandInRepositories.GetMainBranch(repository) :
                StandInRepositories.GetBranches(repository).Find(b => b.Name == branchName);
        }

        /// <summary>
        /// Runs a query on the server; a query that names no repository runs on the workspace's.
        /// </summary>
        public ViewQueryResult FindQuery(WorkspaceInfo wkInfo, string query)
        {
            StandInQueries.Result found = StandInQueries.Find(
                query, wkInfo == null ? null : GetRepositorySpec(wkInfo));

            ViewQueryResult result = new ViewQueryResult();
            foreach (RepObjectInfo info in found.Objects)
                result.Objects.Add(new ViewQueryResult.ExtendedRepObjectInfo(info, found.RepSpec));

            return result;
        }
    }
}

namespace PlasticGui.WorkspaceWindow
{
    public class ProgressData
    {
        public string Status;
        public string Details;
        public double ProgressValue;
    }

    public static class GetProgressBarPercent
    {
        /// <summary>
        /// The percent done, from 0 to 100.
        /// </summary>
        public static double ForTransfer(long done, long total)
        {
            return total <= 0 ? 0 : 100.0 * done / total;
        }
    }
}
