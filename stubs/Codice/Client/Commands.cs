// Stand-in for the maker's client connection (Codice.Client.Common.CmConnection and the
// handlers it hands out): the local workspaces (registry, metadata folder, tree state) and the
// servers' repositories, served by the stand-in store (StandInServer). Also the client's path
// helpers, repository resolver cache, calling user, server setting and selector builder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Codice.Client.Commands;
using Codice.Client.Commands.WkTree;
using Codice.CM.Common;
using Codice.CM.Common.Mount;
using Codice.CM.Common.Workspaces;
using Codice.CM.Interfaces;
using Codice.CM.WorkspaceServer;
using Codice.CM.WorkspaceServer.DataStore.Configuration;
using PlasticGui;
using PlasticPipe;
using StandInServer;

namespace Codice.Client.Common
{
    public partial class ClientConfig
    {
        /// <summary>
        /// The server the client works with: client.conf's "server" key, e.g. "acme@cloud".
        /// </summary>
        public string GetWorkspaceServer()
        {
            return mData.GetValue(SERVER_KEY);
        }

        const string SERVER_KEY = "server";
    }

    public class UserInfo
    {
        public static UserInfo Get()
        {
            return mInstance;
        }

        /// <summary>
        /// The user the client runs as: client.conf's "user" key.
        /// </summary>
        public string GetCurrentUserName()
        {
            return ClientConfig.Get().GetClientConfigData().GetValue(USER_KEY);
        }

        static readonly UserInfo mInstance = new UserInfo();

        internal const string USER_KEY = "user";
    }

    public class CmConnection
    {
        public static CmConnection Get()
        {
            return mInstance;
        }

        public IWorkspaceHandler GetWorkspaceHandler() { return mWorkspaceHandler; }

        public IWorkspaceTreeHandler GetWorkspaceTreeHandler() { return mWorkspaceTreeHandler; }

        public SelectorHandler GetSelectorHandler() { return mSelectorHandler; }

        public BuildPlasticServer GetBuildPlasticServer() { return mBuildPlasticServer; }

        public IServerResolver UnityOrgResolver { get { return mUnityOrgResolver; } }

        public ICloudWorkspaceHandler GetCloudWorkspaceHandler(string server) { return new RepositoryServer(server); }

        public RepositoryServer GetRepositoryHandler(string server) { return new RepositoryServer(server); }

        public RepositoryServer GetBranchHandler(string server) { return new RepositoryServer(server); }

        public RepositoryServer GetMarkerHandler(string server) { return new RepositoryServer(server); }

        public RepositoryServer GetItemHandler(string server) { return new RepositoryServer(server); }

        readonly WorkspaceHandler mWorkspaceHandler = new WorkspaceHandler();
        readonly WorkspaceTreeHandler mWorkspaceTreeHandler = new WorkspaceTreeHandler();
        readonly SelectorHandler mSelectorHandler = new SelectorHandler();
        readonly BuildPlasticServer mBuildPlasticServer = new BuildPlasticServer();
        readonly UnityOrgResolver mUnityOrgResolver = new UnityOrgResolver();

        static readonly CmConnection mInstance = new CmConnection();
    }

    /// <summary>
    /// A spec may name an organization alone: its server is the organization's cloud server.
    /// </summary>
    class UnityOrgResolver : IServerResolver
    {
        public string ResolveServer(string server)
        {
            return server.Contains('@') ? server : StandInAccounts.GetCloudServer(server);
        }
    }

    /// <summary>
    /// Finds what a spec names on its server; null when the server has no such object.
    /// </summary>
    public class SpecResolver
    {
        public RepositoryInfo GetRepInfo(RepositorySpec repSpec)
        {
            StandInRepositories.Repository repository = StandInRepositories.FindByName(
                ServerOrganizationParser.GetOrganizationFromServer(repSpec.Server), repSpec.Name);

            return repository == null ? null :
                new RepositoryInfo(new RepId(repository.Id, 0), repository.Name, repSpec.Server);
        }

        public object GetObjectInfoFromSpec(BranchSpec branchSpec)
        {
            if (GetRepInfo(branchSpec.repSpec) == null)
                return null;

            StandInRepositories.Repository repository = RepositoryServer.GetRepository(branchSpec.repSpec);
            return branchSpec.name == StandInRepositories.MAIN_BRANCH ?
                StandInRepositories.GetMainBranch(repository) :
                StandInRepositories.GetBranches(repository).Find(b => b.Name == branchSpec.name);
        }
    }

    public class BuildPlasticServer
    {
        public PlasticServer FromString(string server)
        {
            if (string.IsNullOrEmpty(server))
                return PlasticServer.Invalid;

            return new PlasticServer(server, ServerOrganizationParser.GetOrganizationFromServer(server));
        }
    }

    /// <summary>
    /// One organization's repository server, answered from the store.
    /// </summary>
    public class RepositoryServer : ICloudWorkspaceHandler
    {
        internal RepositoryServer(string server)
        {
            mServer = server;
            mOrganization = ServerOrganizationParser.GetOrganizationFromServer(server);
        }

        public List<WorkspaceShareInfo> GetWorkspaceSharesForCallingUser()
        {
            if (!StandInRepositories.OrganizationExists(mOrganization))
                throw new CmException("ORGANIZATION_DOES_NOT_EXIST",
                    string.Format("The organization of '{0}' does not exist.", mServer));

            List<WorkspaceShareInfo> result = new List<WorkspaceShareInfo>();

            foreach (string name in StandInRepositories.GetSharedRepositories(
                mOrganization, GetCallingUser() ?? string.Empty))
            {
                StandInRepositories.Repository repository = StandInRepositories.FindByName(mOrganization, name);
                if (repository != null)
                    result.Add(new WorkspaceShareInfo { RepositoryId = new RepId(repository.Id, 0), Name = name });
            }

            return result;
        }

        public RepositoryInfo GetRepositoryInfo(RepId repId)
        {
            StandInRepositories.Repository repository = StandInRepositories.FindById(mOrganization, repId.Id);
            return repository == null ? null : new RepositoryInfo(repId, repository.Name, mServer);
        }

        public BranchInfo GetMainBranch(RepId repId)
        {
            return StandInRepositories.GetMainBranch(GetRepository(repId));
        }

        /// <summary>
        /// Found among the branches, the main one included while it has no changeset yet.
        /// </summary>
        public BranchInfo GetBranchInfo(RepId repId, long id)
        {
            return FindBranch(repId, b => b.Id == id);
        }

        public BranchInfo GetBranchInfoByName(RepId repId, string name)
        {
            return FindBranch(repId, b => b.Name == name);
        }

        BranchInfo FindBranch(RepId repId, Predicate<BranchInfo> match)
        {
            StandInRepositories.Repository repository = GetRepository(repId);
            BranchInfo main = StandInRepositories.GetMainBranch(repository);
            return match(main) ? main : StandInRepositories.GetBranches(repository).Find(match);
        }

        public MarkerInfo GetMarkerInfo(RepId repId, long id)
        {
            return StandInRepositories.GetLabels(GetRepository(repId)).Find(l => l.Id == id);
        }

        public MarkerInfo GetMarkerInfoByName(RepId repId, string name)
        {
            return StandInRepositories.GetLabels(GetRepository(repId)).Find(l => l.Name == name);
        }

        public ChangesetInfo GetChangesetInfo(RepId repId, long id)
        {
            return StandInRepositories.GetChangeset(GetRepository(repId), id);
        }

        /// <summary>
        /// A drive workspace is a new repository of the organization, shared with the calling
        /// user.
        /// </summary>
        public RepId CreateWorkspace(string name)
        {
            StandInRepositories.Repository repository = StandInRepositories.CreateRepository(mOrganization, name);
            StandInRepositories.ShareRepository(mOrganization, name, GetCallingUser());
            return new RepId(repository.Id, 0);
        }

        /// <summary>
        /// The user the client works as (client.conf's, or the one given for this run), else the
        /// user of the server's profile, which sign-in saves before client.conf has a user.
        /// </summary>
        string GetCallingUser()
        {
            return UserInfo.Get().GetCurrentUserName() ?? ProfilesConfig.GetUser(mServer);
        }

        public void CreateUvcsConnection(RepId repId, string name, string path, string targetServer,
            RepId targetRepId, int targetId, UvcsConnectionTargetType targetType)
        {
            SaveUvcsConnection(repId, new UvcsConnectionInfo(
                Guid.NewGuid(), name, path, targetServer, targetRepId, targetId, targetType, -1));
        }

        /// <summary>
        /// Shares the workspace with a user, by the user's SEID.
        /// </summary>
        public void ShareWorkspace(RepId repId, string path, SEID user)
        {
            StandInRepositories.ShareRepository(
                mOrganization, GetRepository(repId).Name, Plastic.API.GetUserName(mServer, user));
        }

        public UvcsConnectionInfo GetUvcsConnection(RepId repId)
        {
            return StandInRepositories.GetUvcsConnection(GetRepository(repId));
        }

        public void SaveUvcsConnection(RepId repId, UvcsConnectionInfo connection)
        {
            StandInRepositories.SaveUvcsConnection(GetRepository(repId), connection);
        }

        internal static StandInRepositories.Repository GetRepository(RepositorySpec repSpec)
        {
            StandInRepositories.Repository result = StandInRepositories.FindByName(
                ServerOrganizationParser.GetOrganizationFromServer(repSpec.Server), repSpec.Name);

            if (result == null)
                throw new CmException("REP_NOT_FOUND",
                    string.Format("The repository '{0}' does not exist.", repSpec));

            return result;
        }

        StandInRepositories.Repository GetRepository(RepId repId)
        {
            StandInRepositories.Repository result = StandInRepositories.FindById(mOrganization, repId.Id);

            if (result == null)
                throw new CmException("REP_NOT_FOUND",
                    string.Format("The repository {0} does not exist on '{1}'.", repId.Id, mServer));

            return result;
        }

        readonly string mServer;
        readonly string mOrganization;
    }

    public class SelectorHandler
    {
        public void SetSelector(WorkspaceInfo wkInfo, string selector)
        {
            WorkspaceDataStore.WriteSelectorToFile(
                selector, WorkspaceMetadata.GetFile(wkInfo, WorkspaceMetadata.SELECTOR_FILE));
        }
    }

    public static class SelectorBuilder
    {
        /// <summary>
        /// A selector that loads the main branch of the repository given as "name@server".
        /// </summary>
        public static string GetSampleSelector(string repositorySpec, string branch)
        {
            return string.Format(
                "repository \"{0}\"{1}  path \"/\"{1}    smartbranch \"{2}\"",
                repositorySpec, Environment.NewLine, branch ?? StandInRepositories.MAIN_BRANCH);
        }
    }

    public class RepositorySpecResolver
    {
        public RepositoryInfo GetRepInfo(RepositorySpec repSpec)
        {
            string key = repSpec.ToString();

            lock (mCache)
            {
                if (mCache.TryGetValue(key, out RepositoryInfo cached))
                    return cached;
            }

            StandInRepositories.Repository repository = RepositoryServer.GetRepository(repSpec);
            RepositoryInfo result = new RepositoryInfo(new RepId(repository.Id, 0), repository.Name, repSpec.Server);

            lock (mCache)
                mCache[key] = result;

            return result;
        }

        internal readonly Dictionary<string, RepositoryInfo> mCache =
            new Dictionary<string, RepositoryInfo>(StringComparer.OrdinalIgnoreCase);
    }

    public static class RepositorySpecResolverProvider
    {
        public static RepositorySpecResolver Get()
        {
            return mResolver;
        }

        public static void UpdateRepository(RepositoryInfo repInfo)
        {
            lock (mResolver.mCache)
                mResolver.mCache[repInfo.GetRepSpec().ToString()] = repInfo;
        }

        public static void InvalidateRepository(RepositoryInfo repInfo)
        {
            lock (mResolver.mCache)
                mResolver.mCache.Remove(repInfo.GetRepSpec().ToString());
        }

        public static void Invalidate()
        {
            lock (mResolver.mCache)
                mResolver.mCache.Clear();
        }

        static readonly RepositorySpecResolver mResolver = new RepositorySpecResolver();
    }

    public static class PathHelper
    {
        public static bool IsContainedOn(string path, string parent)
        {
            string fullPath = Clean(path);
            string fullParent = Clean(parent);

            return fullPath.Equals(fullParent, GetPathComparison()) ||
                fullPath.StartsWith(fullParent.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, GetPathComparison());
        }

        public static bool IsSamePath(string path1, string path2)
        {
            return IsSameCleanPath(path1, path2);
        }

        public static bool IsSamePath(string path1, string path2, char separator)
        {
            return string.Equals(
                path1?.TrimEnd(separator), path2?.TrimEnd(separator), GetPathComparison()) ||
                (path1 == separator.ToString() && path2 == separator.ToString());
        }

        public static bool IsSameCleanPath(string path1, string path2)
        {
            return string.Equals(Clean(path1), Clean(path2), GetPathComparison());
        }

        public static StringComparer GetPathComparer()
        {
            return OperatingSystem.IsLinux() ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
        }

        public static StringComparison GetPathComparison()
        {
            return OperatingSystem.IsLinux() ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        }

        public static IComparer<string> GetPathSorter()
        {
            return GetPathComparer();
        }

        static string Clean(string path)
        {
            string result = Path.GetFullPath(path);
            return result.Length > 1 ? result.TrimEnd(Path.DirectorySeparatorChar) : result;
        }
    }

    public static class WorkspacePath
    {
        /// <summary>
        /// The path inside the workspace, e.g. "dir/file.txt".
        /// </summary>
        public static string GetWorkspaceRelativePath(string wkPath, string path)
        {
            return Path.GetRelativePath(wkPath, path);
        }

        /// <summary>
        /// The repository form of a path inside the workspace: "/" for the root, "/dir/file".
        /// </summary>
        public static string ClientToCM(string path, string wkPath)
        {
            string relative = Path.GetRelativePath(wkPath, path);
            return relative == "." ? "/" : "/" + relative.Replace(Path.DirectorySeparatorChar, '/');
        }
    }
}

namespace Codice.Client.Commands
{
    public interface IWorkspaceHandler
    {
        WorkspaceInfo[] GetWorkspaceList();
        WorkspaceInfo GetWorkspaceFromPath(string path);
        void CreateWorkspace(WorkspaceInfo wkInfo, bool bDeleteContent, out string warning);
        void DeleteWorkspace(WorkspaceInfo wkInfo, bool bDeleteContent);
        WorkspaceInfo ChangeWorkspaceLocation(WorkspaceInfo wkInfo, string newPath);
    }

    public interface IWorkspaceTreeHandler
    {
        bool IsGameUIWorkspace(WorkspaceInfo wkInfo);
        void SetAsGameUIWorkspace(WorkspaceInfo wkInfo);
        long GetLoadedChangeset(WorkspaceInfo wkInfo);
        bool HasChanges(WorkspaceInfo wkInfo);
        object GetItemIdWithMountPointIdFromPath(WorkspaceInfo wkInfo, string path, out MountPointId mountPointId);
        void AcquireReaderLock(WorkspaceInfo wkInfo);
        void ReleaseReaderLock(WorkspaceInfo wkInfo);
        WorkspaceTreeNode UnsafeGetInternalWorkspaceTreeNode(WorkspaceInfo wkInfo, string path);
    }

    /// <summary>
    /// The workspaces file and the metadata folders: creating a workspace registers it, makes its
    /// folder and its metadata folder; deleting one unregisters it and removes its metadata,
    /// and its files only when asked to.
    /// </summary>
    class WorkspaceHandler : IWorkspaceHandler
    {
        public WorkspaceInfo[] GetWorkspaceList()
        {
            return WorkspaceDataStore.Get().GetWorkspaces().ToArray();
        }

        public WorkspaceInfo GetWorkspaceFromPath(string path)
        {
            return WorkspaceDataStore.Get().GetWorkspaces().Find(
                w => Codice.Client.Common.PathHelper.IsSamePath(w.ClientPath, path));
        }

        public void CreateWorkspace(WorkspaceInfo wkInfo, bool bDeleteContent, out string warning)
        {
            warning = null;
            Directory.CreateDirectory(wkInfo.ClientPath);
            Directory.CreateDirectory(WorkspaceConfigFile.GetPlasticWkConfigPath(wkInfo));
            WorkspaceDataStore.Get().AddWorkspace(wkInfo);
        }

        public void DeleteWorkspace(WorkspaceInfo wkInfo, bool bDeleteContent)
        {
            WorkspaceDataStore.Get().RemoveWorkspace(wkInfo);

            string metadataDir = WorkspaceConfigFile.GetPlasticWkConfigPath(wkInfo);
            if (Directory.Exists(metadataDir))
                Directory.Delete(metadataDir, true);

            if (bDeleteContent && Directory.Exists(wkInfo.ClientPath))
                Directory.Delete(wkInfo.ClientPath, true);
        }

        public WorkspaceInfo ChangeWorkspaceLocation(WorkspaceInfo wkInfo, string newPath)
        {
            WorkspaceInfo result = new WorkspaceInfo(wkInfo.Name, newPath, wkInfo.Id);
            WorkspaceDataStore.Get().AddWorkspace(result);
            return result;
        }
    }

    class WorkspaceTreeHandler : IWorkspaceTreeHandler
    {
        public bool IsGameUIWorkspace(WorkspaceInfo wkInfo)
        {
            return File.Exists(WorkspaceMetadata.GetFile(wkInfo, WorkspaceMetadata.GAMEUI_FILE));
        }

        public void SetAsGameUIWorkspace(WorkspaceInfo wkInfo)
        {
            string file = WorkspaceMetadata.GetFile(wkInfo, WorkspaceMetadata.GAMEUI_FILE);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, string.Empty);
        }

        public long GetLoadedChangeset(WorkspaceInfo wkInfo)
        {
            return WorkspaceMetadata.Load(wkInfo).LoadedChangeset;
        }

        public bool HasChanges(WorkspaceInfo wkInfo)
        {
            return WorkspaceMetadata.Load(wkInfo).Pending.Count > 0;
        }

        /// <summary>
        /// The id of a loaded item is its path inside the workspace ("/dir/file"); null when the
        /// path is not loaded.
        /// </summary>
        public object GetItemIdWithMountPointIdFromPath(WorkspaceInfo wkInfo, string path, out MountPointId mountPointId)
        {
            mountPointId = MountPointId.WORKSPACE_ROOT;
            string cmPath = Codice.Client.Common.WorkspacePath.ClientToCM(path, wkInfo.ClientPath);
            return WorkspaceMetadata.Load(wkInfo).Revisions.ContainsKey(cmPath) ? cmPath : null;
        }

        public void AcquireReaderLock(WorkspaceInfo wkInfo)
        {
            Monitor.Enter(GetLock(wkInfo));
        }

        public void ReleaseReaderLock(WorkspaceInfo wkInfo)
        {
            Monitor.Exit(GetLock(wkInfo));
        }

        public WorkspaceTreeNode UnsafeGetInternalWorkspaceTreeNode(WorkspaceInfo wkInfo, string path)
        {
            return WorkspaceMetadata.Load(wkInfo).GetTree();
        }

        static object GetLock(WorkspaceInfo wkInfo)
        {
            lock (mLocks)
            {
                if (!mLocks.TryGetValue(wkInfo.Id, out object result))
                    mLocks[wkInfo.Id] = result = new object();
                return result;
            }
        }

        static readonly Dictionary<Guid, object> mLocks = new Dictionary<Guid, object>();
    }
}

namespace Codice.CM.Interfaces
{
    public interface ICloudWorkspaceHandler
    {
        List<WorkspaceShareInfo> GetWorkspaceSharesForCallingUser();
        RepId CreateWorkspace(string name);
        void CreateUvcsConnection(RepId repId, string name, string path, string targetServer,
            RepId targetRepId, int targetId, UvcsConnectionTargetType targetType);
        void ShareWorkspace(RepId repId, string path, SEID user);
        UvcsConnectionInfo GetUvcsConnection(RepId repId);
        void SaveUvcsConnection(RepId repId, UvcsConnectionInfo connection);
    }
}
