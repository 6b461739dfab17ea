/*
 * Converts between a workspace's selector file and a connection target made of a repository, a
 * numeric id and a kind (branch, changeset, label or shelve). ReadSelector parses the file into a
 * TargetInfo and asks the server for the ids of named labels and branches. WriteSelector goes the
 * other way: it looks up names by id on the server and writes a three-line selector. Both read and
 * write take a FileStamp of the selector file, which IsLocallyChanged later compares against a
 * fresh stamp. IsUpdatedOnServer compares a stored snapshot with a target's server, repository, id
 * and type.
 */
using System;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Selectors;
using Codice.CM.Common.Workspaces;
using Codice.CM.WorkspaceServer;

namespace CloudDrive.Monitoring
{
    internal static class UpdateUvcsConnectionTarget
    {
        /// <summary>
        /// Id depends on Type: a branch id, a changeset id, a label (marker) id, or a shelve number
        /// parsed from the selector text. SelectorFileStamp is the stamp of the selector file when
        /// it was read.
        /// </summary>
        internal record TargetInfo(
            RepositoryInfo RepInfo,
            int Id,
            UvcsConnectionTargetType Type,
            FileStamp SelectorFileStamp);

        /// <summary>
        /// Returns true when there is no snapshot or when id, type, repository or server differ
        /// from it. The server compare ignores case, so "Host:8087" and "host:8087" count as the
        /// same server.
        /// </summary>
        internal static bool IsUpdatedOnServer(
            string server,
            RepId repId,
            int id,
            UvcsConnectionTargetType type,
            UvcsConnectionSnapshot localSnapshot)
        {
            return localSnapshot == null ||
                localSnapshot.TargetId != id ||
                localSnapshot.TargetType != type ||
                !localSnapshot.TargetRepId.Equals(repId) ||
                !localSnapshot.TargetServer.Equals(server, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The selector text is built from server lookups before anything is written. If the
        /// branch, changeset or label is gone, a CmException is thrown and the file is left as it
        /// was. The returned stamp describes the newly written file.
        /// </summary>
        internal static FileStamp WriteSelector(
            RepositoryInfo targetRepInfo,
            int targetId,
            UvcsConnectionTargetType targetType,
            string wkPath)
        {
            return WriteSelectorContent(
                GetSelector(targetRepInfo, targetId, targetType), wkPath);
        }

        /// <summary>
        /// Stamps the selector file again and compares the result with a stamp recorded earlier.
        /// Any difference, as FileStamp.Equals defines it, counts as a local change.
        /// </summary>
        internal static bool IsLocallyChanged(
            FileStamp selectorFileStamp,
            string uvcsWorkspacePath)
        {
            FileStamp fileStamp = new FileStamp(
                VcsWorkspaceFiles.GetSelectorFilePath(uvcsWorkspacePath));

            return !selectorFileStamp.Equals(fileStamp);
        }

        internal static TargetInfo ReadSelector(
            string uvcsWorkspacePath)
        {
            string selectorFilePath = VcsWorkspaceFiles.GetSelectorFilePath(uvcsWorkspacePath);

            string selectorContent = WorkspaceDataStore.ReadSelectorFromFile(selectorFilePath);
            FileStamp fileStamp = new FileStamp(selectorFilePath);

            // A missing or empty selector throws instead of yielding a default target.
            if (string.IsNullOrEmpty(selectorContent))
                throw new Exception(
                    $"No selector content for '{uvcsWorkspacePath}'");

            RepositorySelector repSelector = GetRepositorySelector(
                selectorContent,
                uvcsWorkspacePath);

            RepositoryInfo repInfo = GetRepository(repSelector, uvcsWorkspacePath);

            // Type and id both come from the same item list. Each one stops at the first item that
            // names a branch, label or shelve.
            UvcsConnectionTargetType targetType =
                GetTargetType(repSelector.items, uvcsWorkspacePath);

            int targetId = GetTargetId(
                repInfo.Server,
                repInfo.Id,
                repSelector.items,
                uvcsWorkspacePath);

            return new TargetInfo(
                repInfo, targetId, targetType, fileStamp);
        }

        /// <summary>
        /// Accepts only a parsed selector that has exactly one repository block with at least one
        /// item. A null parse result, two repository blocks or an empty item list all throw.
        /// </summary>
        static RepositorySelector GetRepositorySelector(
            string selectorContent,
            string uvcsWorkspacePath)
        {
            WorkspaceSelector wkSelector =
                SelectorManager.ParseSelector(selectorContent);

            if (wkSelector == null ||
                wkSelector.Selectors == null ||
                wkSelector.Selectors.Length != 1 ||
                wkSelector.Selectors[0] == null ||
                wkSelector.Selectors[0].items == null ||
                wkSelector.Selectors[0].items.Length == 0)
                throw new Exception(
                    $"Not valid selector for '{uvcsWorkspacePath}'");

            return wkSelector.Selectors[0];
        }

        static RepositoryInfo GetRepository(
            RepositorySelector repositorySelector,
            string uvcsWorkspacePath)
        {
            // Builds a spec from the selector's repository name, such as "repo@host:8087". The
            // resolver then turns that spec into full repository info, including the server and id
            // that GetTargetId needs.
            RepositorySpec repSpec = new
                SpecGenerator().GenRepositorySpec(false, repositorySelector.name, null);

            if (repSpec == null)
                throw new Exception(
                    $"Not valid selector repository for '{uvcsWorkspacePath}'");

            RepositorySpecResolver resolver =
                RepositorySpecResolverProvider.Get();

            return resolver.GetRepInfo(repSpec);
        }

        /// <summary>
        /// Items that name no branch, label or shelve are skipped. A branch with a changeset
        /// attribute gives Changeset; a branch without one gives Branch. If no item matches, it
        /// throws.
        /// </summary>
        static UvcsConnectionTargetType GetTargetType(
            ItemSelector[] items,
            string uvcsWorkspacePath)
        {
            foreach (ItemSelector item in items)
            {
                if (item.branch != null)
                {
                    return string.IsNullOrEmpty(item.branch.changeset) ?
                        UvcsConnectionTargetType.Branch :
                        UvcsConnectionTargetType.Changeset;
                }

                if (item.label != null)
                    return UvcsConnectionTargetType.Label;

                if (item.shelve != null)
                    return UvcsConnectionTargetType.Shelve;
            }

            throw new Exception(
                $"Not valid selector target for '{uvcsWorkspacePath}'");
        }

        /// <summary>
        /// Shelve and changeset ids are parsed from the selector text, so "42" gives 42 and "abc"
        /// throws. Label and branch names are resolved through the server's handlers, which needs a
        /// working connection. A name the server does not know also throws.
        /// </summary>
        static int GetTargetId(
            string server,
            RepId repId,
            ItemSelector[] items,
            string uvcsWorkspacePath)
        {
            foreach (ItemSelector item in items)
            {
                if (item.shelve != null)
                {
                    int shelveId;

                    if (int.TryParse(item.shelve.name, out shelveId))
                        return shelveId;

                    throw new Exception(
                        $"Not valid selector shelve for '{uvcsWorkspacePath}'");
                }

                if (item.label != null)
                {
                    MarkerInfo markerInfo = CmConnection.Get().GetMarkerHandler(server).
                        GetMarkerInfoByName(repId, item.label.name);

                    if (markerInfo == null)
                        throw new Exception(
                            $"Not valid selector label for '{uvcsWorkspacePath}'");

                    return (int)markerInfo.Id;
                }

                if (item.branch != null)
                {
                    if (!string.IsNullOrEmpty(item.branch.changeset))
                    {
                        int csetId;

                        if (int.TryParse(item.branch.changeset, out csetId))
                            return csetId;

                        throw new Exception(
                            $"Not valid selector changeset for '{uvcsWorkspacePath}'");
                    }

                    BranchInfo brInfo = CmConnection.Get().GetBranchHandler(server).
                        GetBranchInfoByName(repId, item.branch.name);

                    if (brInfo == null)
                        throw new Exception(
                            $"Not valid selector branch for '{uvcsWorkspacePath}'");

                    return (int)brInfo.Id;
                }
            }

            throw new Exception(
                $"Not valid selector target for '{uvcsWorkspacePath}'");
        }

        /// <summary>
        /// For repository "repo" on "host:8087" and branch id 5 named "/main", this produces the
        /// lines repository "repo@host:8087", then path "/", then smartbranch "/main". Each line is
        /// indented further than the one before.
        /// </summary>
        static string GetSelector(
            RepositoryInfo targetRepInfo,
            int targetId,
            UvcsConnectionTargetType targetType)
        {
            return
                $"repository \"{targetRepInfo.Name}@{targetRepInfo.Server}\"" +
                Environment.NewLine +
                $"  path \"/\"" +
                Environment.NewLine +
                $"    {GetTargetRule(targetRepInfo.Server, targetRepInfo.Id, targetId, targetType)}";
        }

        /// <summary>
        /// Branch, changeset and label rules each look up names on the server. A shelve rule uses
        /// the numeric id directly, so it needs no connection. An unknown type throws
        /// NotSupportedException.
        /// </summary>
        static string GetTargetRule(
            string server,
            RepId repId,
            int targetId,
            UvcsConnectionTargetType targetType)
        {
            switch (targetType)
            {
                case UvcsConnectionTargetType.Branch:
                    return GetBranchRule(server, repId, targetId);

                case UvcsConnectionTargetType.Changeset:
                    return GetChangesetRule(server, repId, targetId);

                case UvcsConnectionTargetType.Label:
                    return GetLabelRule(server, repId, targetId);

                case UvcsConnectionTargetType.Shelve:
                    return GetShelveRule(targetId);

                default:
                    throw new NotSupportedException(
                        $"Not supported target type '{targetType}'");
            }
        }

        /// <summary>
        /// A branch id the server does not know raises CmException with DOES_NOT_EXIST, and no rule
        /// is produced.
        /// </summary>
        static string GetBranchRule(string server, RepId repId, int brId)
        {
            BranchInfo brInfo = CmConnection.Get().GetBranchHandler(server).
                GetBranchInfo(repId, brId);

            if (brInfo == null)
                throw new CmException(
                    "DOES_NOT_EXIST",
                    $"Branch {brId}");

            return $"smartbranch \"{brInfo.Name}\"";
        }

        /// <summary>
        /// Needs two lookups: the changeset itself, to get its branch id, and then that branch, to
        /// get its name. Changeset 42 on "/main" yields smartbranch "/main" changeset "42".
        /// </summary>
        static string GetChangesetRule(string server, RepId repId, int csetId)
        {
            ChangesetInfo csetInfo = CmConnection.Get().GetItemHandler(server).
                GetChangesetInfo(repId, csetId);

            if (csetInfo == null)
                throw new CmException(
                    "DOES_NOT_EXIST",
                    $"Changeset {csetId}");

            BranchInfo brInfo = CmConnection.Get().GetBranchHandler(server).
                GetBranchInfo(repId, csetInfo.BranchId);

            if (brInfo == null)
                throw new CmException(
                    "DOES_NOT_EXIST",
                    $"Branch {csetInfo.BranchId}");

            return $"smartbranch \"{brInfo.Name}\" changeset \"{csetId}\"";
        }

        /// <summary>
        /// The label is looked up by id to get the name that the rule must contain.
        /// </summary>
        static string GetLabelRule(string server, RepId repId, int labelId)
        {
            MarkerInfo markerInfo = CmConnection.Get().GetMarkerHandler(server).
                GetMarkerInfo(repId, labelId);

            if (markerInfo == null)
                throw new CmException(
                    "DOES_NOT_EXIST",
                    $"Label {labelId}");

            return $"label \"{markerInfo.Name}\"";
        }

        static string GetShelveRule(int targetId)
        {
            return $"shelve \"{targetId}\"";
        }

        /// <summary>
        /// The stamp is taken after the write, so it matches the content just written. A later
        /// IsLocallyChanged call then reports only edits made after this point.
        /// </summary>
        static FileStamp WriteSelectorContent(
            string selector,
            string wkPath)
        {
            string selectorFilePath = VcsWorkspaceFiles.GetSelectorFilePath(wkPath);

            WorkspaceDataStore.WriteSelectorToFile(
                selector, selectorFilePath);

            return new FileStamp(selectorFilePath);
        }
    }
}
