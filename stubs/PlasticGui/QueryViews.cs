// Stand-in for the maker's PlasticGui query views: the text filter of tables, tree nodes, query
// results, the column texts of repository objects, the branches by id, the query history of the
// views and the branch tree node; also the help objects that views are handed. Only the members
// the project calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using Codice.CM.Common;
using Codice.Utils;
using StandInServer;

namespace PlasticGui
{
    /// <summary>
    /// The text typed to filter a table: a row matches when any of its columns contains the
    /// text, ignoring case. An empty text matches every row.
    /// </summary>
    public class Filter
    {
        public interface IFilterableRow
        {
            string GetColumnText(string columnName);
        }

        public readonly string Text;

        public bool IsEmpty { get { return Text.Length == 0; } }

        public Filter(string text)
        {
            Text = (text ?? string.Empty).Trim();
        }

        /// <summary>
        /// Whether the text holds the filter, ignoring case.
        /// </summary>
        public bool MatchFull(string text)
        {
            return IsEmpty || (text != null && text.Contains(Text, StringComparison.CurrentCultureIgnoreCase));
        }

        public bool IsMatch(IFilterableRow row, List<string> columnNames)
        {
            if (IsEmpty)
                return true;

            foreach (string columnName in columnNames)
            {
                string columnText = row.GetColumnText(columnName);

                if (columnText != null && columnText.Contains(Text, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }

            return false;
        }
    }

    public interface IPlasticTreeNode
    {
        List<IPlasticTreeNode> Children { get; }
    }

    public interface IPlasticTree
    {
    }
}

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    /// <summary>
    /// The objects a query found, each with the repository it is in.
    /// </summary>
    public class ViewQueryResult
    {
        public class ExtendedRepObjectInfo
        {
            public readonly RepObjectInfo RepObjectInfo;
            public readonly RepositorySpec RepSpec;

            public ExtendedRepObjectInfo(RepObjectInfo repObjectInfo, RepositorySpec repSpec)
            {
                RepObjectInfo = repObjectInfo;
                RepSpec = repSpec;
            }
        }

        public readonly List<ExtendedRepObjectInfo> Objects = new List<ExtendedRepObjectInfo>();
    }

    public static class RepObjectInfoView
    {
        /// <summary>
        /// The text of a repository object's column, by the column's localized title (the branch
        /// tables' titles or the query views' ones): its name (a changeset's number, a review's
        /// title, a deleted item's path), repository, creator (the owner's user name), dates,
        /// comment, guid, changeset, branch, and a review's status, reviewers and comment count.
        /// </summary>
        public static string GetColumnText(RepositorySpec repSpec, RepObjectInfo info, string columnName)
        {
            if (Is(columnName, PlasticLocalization.Name.TableColumnName, PlasticLocalization.Name.NameHeader,
                    PlasticLocalization.Name.ColumnTitle, PlasticLocalization.Name.Item))
                return GetName(info);

            if (Is(columnName, PlasticLocalization.Name.TableColumnRepository, PlasticLocalization.Name.Repository))
                return repSpec?.ToString() ?? string.Empty;

            if (Is(columnName, PlasticLocalization.Name.TableColumnCreatedBy, PlasticLocalization.Name.HeaderCreatedBy,
                    PlasticLocalization.Name.LastEditedBy))
                return Plastic.API.GetUserName(repSpec?.Server, info.Owner);

            if (Is(columnName, PlasticLocalization.Name.TableColumnCreationDate,
                    PlasticLocalization.Name.CreationDateHeader, PlasticLocalization.Name.DateModified))
                return info.LocalTimeStamp.ToString();

            if (Is(columnName, PlasticLocalization.Name.TableColumnComment, PlasticLocalization.Name.CommentHeader))
                return info.Comment ?? string.Empty;

            if (Is(columnName, PlasticLocalization.Name.Guid))
                return info.GUID.ToString();

            if (Is(columnName, PlasticLocalization.Name.ChangesetHeader))
                return (info is MarkerInfo label ? label.Changeset : ((RemovedRealizationInfo)info).DirRev.Changeset).ToString();

            if (Is(columnName, PlasticLocalization.Name.HeaderBranch))
                return info is MarkerExtendedInfo extendedLabel ? extendedLabel.BranchName : BranchInfoCache.GetBranch(repSpec,
                    info is ChangesetInfo changeset ? changeset.BranchId : ((RemovedRealizationInfo)info).DirRev.BranchId)?.Name;

            if (info is ReviewInfo review)
                return GetReviewColumnText(repSpec, review, columnName);

            return string.Empty;
        }

        static string GetReviewColumnText(RepositorySpec repSpec, ReviewInfo review, string columnName)
        {
            if (Is(columnName, PlasticLocalization.Name.ModificationDateHeader))
                return review.LocalModifiedTimeStamp.ToString();

            if (Is(columnName, PlasticLocalization.Name.ColumnReviewers))
                return string.Join(", ", (review.Reviewers ?? new List<CodeReviewerInfo>()).ConvertAll(
                    r => Plastic.API.GetUserName(repSpec?.Server, r.Reviewer)));

            if (Is(columnName, PlasticLocalization.Name.ColumnComments))
                return (review.UserCommentsCount + review.UnansweredQuestionsCount + review.UnresolvedChangesCount).ToString();

            if (!Is(columnName, PlasticLocalization.Name.ColumnStatus))
                return string.Empty;

            switch ((CodeReviewStatus)review.StatusId)
            {
                case CodeReviewStatus.Reviewed:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewStatus_Approved);
                case CodeReviewStatus.ReworkRequired:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewStatus_Rejected);
                default:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewStatus_Pending);
            }
        }

        static string GetName(RepObjectInfo info)
        {
            switch (info)
            {
                case BranchInfo branch:
                    return branch.Name;
                case ChangesetInfo changeset:
                    return changeset.ChangesetId.ToString();
                case MarkerInfo label:
                    return label.Name;
                case AttributeInfo attribute:
                    return attribute.Name;
                case ReviewInfo review:
                    return review.Title;
                case RemovedRealizationInfo removed:
                    return removed.CmPath;
                default:
                    return info.Id.ToString();
            }
        }

        static bool Is(string columnName, params PlasticLocalization.Name[] names)
        {
            return Array.Exists(names, name => columnName == PlasticLocalization.GetString(name));
        }
    }

    /// <summary>
    /// The branches of the repositories by id, read from the server once.
    /// </summary>
    public static class BranchInfoCache
    {
        /// <summary>
        /// Null when the repository has no such branch.
        /// </summary>
        public static BranchInfo GetBranch(RepositorySpec repSpec, long branchId)
        {
            string key = repSpec + "#" + branchId;

            lock (mBranches)
            {
                if (mBranches.TryGetValue(key, out BranchInfo cached))
                    return cached;
            }

            StandInRepositories.Repository repository = StandInRepositories.FindByName(
                ServerOrganizationParser.GetOrganizationFromServer(repSpec.Server), repSpec.Name);
            BranchInfo main = repository == null ? null : StandInRepositories.GetMainBranch(repository);
            BranchInfo result = repository == null ? null : main.Id == branchId ? main :
                StandInRepositories.GetBranches(repository).Find(b => b.Id == branchId);

            if (result == null)
                return null;

            lock (mBranches)
                mBranches[key] = result;

            return result;
        }

        static readonly Dictionary<string, BranchInfo> mBranches = new Dictionary<string, BranchInfo>();
    }

    public interface IQueryPanel
    {
        void LoadQuery(string customQuery);
    }

    public interface IRefreshableView
    {
        void Refresh();
    }

    /// <summary>
    /// A workspace's queries, per view: the history of queries run (newest first) and the default
    /// query, the one set as default or else the view's own ("find branch", "find changeset").
    /// Kept in the user config folder, views/<workspace id>.queries, one line a query: view type,
    /// "history" or "default", date, query (tab-separated).
    /// </summary>
    public class ViewQueryStorer
    {
        public static ViewQueryStorer Get(WorkspaceInfo wkInfo)
        {
            return new ViewQueryStorer(Path.Combine(UserConfigFolder.GetSubFolder("views"), wkInfo.Id + ".queries"));
        }

        /// <summary>
        /// Puts the query at the top of the view's history.
        /// </summary>
        public void AddQuery(ViewType viewType, string query)
        {
            List<string[]> records = Read();
            records.RemoveAll(r => r[0] == viewType.ToString() && r[1] == HISTORY && r[3] == query);
            records.Add(new[] { viewType.ToString(), HISTORY, DateTime.Now.ToString("o"), query });
            Write(records);
        }

        /// <summary>
        /// Goes back to the default query, which becomes the newest in the history.
        /// </summary>
        public string Reset(ViewType viewType)
        {
            string result = GetDefaultQuery(viewType);

            if (!string.IsNullOrEmpty(result))
                AddQuery(viewType, result);

            return result;
        }

        public void ClearHistory(ViewType viewType)
        {
            List<string[]> records = Read();
            records.RemoveAll(r => r[0] == viewType.ToString() && r[1] == HISTORY);
            Write(records);
        }

        public void SetDefaultQuery(ViewType viewType, string query)
        {
            List<string[]> records = Read();
            records.RemoveAll(r => r[0] == viewType.ToString() && r[1] == DEFAULT);
            records.Add(new[] { viewType.ToString(), DEFAULT, DateTime.Now.ToString("o"), query });
            Write(records);
        }

        public string[] GetQueriesOrderedByDate(ViewType viewType)
        {
            List<string[]> history = Read().FindAll(r => r[0] == viewType.ToString() && r[1] == HISTORY);
            history.Reverse();
            return history.OrderByDescending(r => DateTime.Parse(r[2], null, DateTimeStyles.RoundtripKind))
                .Select(r => r[3]).ToArray();
        }

        public string GetDefaultQuery(ViewType viewType)
        {
            string[] record = Read().Find(r => r[0] == viewType.ToString() && r[1] == DEFAULT);

            if (record != null)
                return record[3];

            switch (viewType)
            {
                case ViewType.BranchesView:
                    return "find branch";
                case ViewType.ChangesetsView:
                    return "find changeset";
                default:
                    return string.Empty;
            }
        }

        ViewQueryStorer(string file)
        {
            mFile = file;
        }

        List<string[]> Read()
        {
            if (!File.Exists(mFile))
                return new List<string[]>();

            return File.ReadAllLines(mFile).Select(l => l.Split('\t', 4)).Where(r => r.Length == 4).ToList();
        }

        void Write(List<string[]> records)
        {
            File.WriteAllLines(mFile, records.Select(r => string.Join("\t", r)));
        }

        const string HISTORY = "history";
        const string DEFAULT = "default";

        readonly string mFile;
    }
}

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    /// <summary>
    /// A branch in the branches table; in a tree, its child branches are below it.
    /// </summary>
    public class BranchTreeNode : IPlasticTreeNode
    {
        public readonly BranchInfo BranchInfo;
        public readonly RepositorySpec RepositorySpec;
        public readonly string ShortBranchName;

        public List<IPlasticTreeNode> Children { get; } = new List<IPlasticTreeNode>();

        public BranchTreeNode(BranchInfo branchInfo, RepositorySpec repositorySpec, string shortBranchName)
        {
            BranchInfo = branchInfo;
            RepositorySpec = repositorySpec;
            ShortBranchName = shortBranchName;
        }
    }
}

namespace PlasticGui.Help
{
    /// <summary>
    /// The product's help; the stand-in has no help panels to show.
    /// </summary>
    public class GuiHelp
    {
        public static GuiHelp ForPlastic()
        {
            return new GuiHelp();
        }
    }

    /// <summary>
    /// Where views report help events; the stand-in has none to report.
    /// </summary>
    public class GuiHelpEvents
    {
    }
}
