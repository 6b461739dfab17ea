using Codice.Client.Common;
using Codice.CM.Common;

namespace CloudDrive.Monitoring
{
    /// <summary>
    /// Resolves the repository a drive workspace's selector loads.
    /// </summary>
    internal static class GetWorkspaceRepositoryInfo
    {
        /// <summary>
        /// Null when the workspace metadata has no selector; throws CmException REP_NOT_FOUND when
        /// the repository no longer exists.
        /// </summary>
        internal static RepositoryInfo Get(WorkspaceInfo wkInfo)
        {
            RepositorySpec repSpec = PlasticGui.Plastic.API.GetRepositorySpec(wkInfo);

            if (repSpec == null)
                return null;

            return RepositorySpecResolverProvider.Get().GetRepInfo(repSpec);
        }

        internal static bool TryGet(WorkspaceInfo wkInfo, out RepositoryInfo repInfo)
        {
            try
            {
                repInfo = Get(wkInfo);
                return repInfo != null;
            }
            catch (CmException)
            {
                repInfo = null;
                return false;
            }
        }
    }
}
