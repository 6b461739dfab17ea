// Stand-in for the maker's PlasticGui.Plastic.API entry point and the workspace window's progress
// data: only the members the project calls.
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;

namespace PlasticGui
{
    public static class Plastic
    {
        public static readonly PlasticAPI API = new PlasticAPI();
    }

    public class PlasticAPI
    {
        /// <summary>
        /// The repository a workspace's selector loads; null when it has no selector.
        /// </summary>
        public RepositorySpec GetRepositorySpec(WorkspaceInfo wkInfo)
        {
            return WorkspaceMetadata.GetSelectorRepSpec(wkInfo);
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
