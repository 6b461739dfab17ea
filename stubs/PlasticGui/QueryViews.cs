// Stand-in for the maker's PlasticGui query views: the text filter of tables, tree nodes, query
// results, the column texts of repository objects and the branch tree node; also the help
// objects that views are handed. Only the members the project calls.
using System;
using System.Collections.Generic;

using Codice.CM.Common;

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
        /// The text of a repository object's column, by the column's localized title: name,
        /// repository, creator (the owner's user name), creation date and comment.
        /// </summary>
        public static string GetColumnText(RepositorySpec repSpec, RepObjectInfo info, string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnName))
                return info is BranchInfo branch ? branch.Name : info.Id.ToString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnRepository))
                return repSpec?.ToString() ?? string.Empty;

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnCreatedBy))
                return Plastic.API.GetUserName(repSpec?.Server, info.Owner);

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnCreationDate))
                return info.LocalTimeStamp.ToString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.TableColumnComment))
                return info.Comment ?? string.Empty;

            return string.Empty;
        }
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
