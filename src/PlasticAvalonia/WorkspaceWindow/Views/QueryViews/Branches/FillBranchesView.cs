using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia.Threading;

using AppUiFramework.DataGrid.Tree;

using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LogWrapper;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches
{
    /// <summary>
    /// Runs a branch query off the UI thread and fills the branches table with its result, as a
    /// list or as a tree of branches by their names' paths, filtered by the view's filter text.
    /// A query that names no repository runs on the workspace's.
    /// </summary>
    internal class FillBranchesView
    {
        internal enum ViewMode { List, Tree }

        /// <summary>
        /// The callbacks may be null: onFillStarted and onFillFinished tell of each load (finished
        /// also after an error), onBranchesLoaded gets the branches found and the working branch,
        /// and onFillFailed the error that the progress controls show. The help objects are for
        /// the view's help tips, which the table has none of.
        /// </summary>
        internal FillBranchesView(
            PlasticTree<BranchTreeNode> table,
            WorkspaceInfo wkInfo,
            IProgressControls progressControls,
            GuiHelp guiHelp,
            GuiHelpEvents guiHelpEvents,
            Action onFillStarted,
            Action onFillFinished,
            Action<List<BranchInfo>, BranchInfo> onBranchesLoaded,
            Action<Exception> onFillFailed,
            IGetFilter getFilter,
            Func<BranchInfo, bool> isHiddenBranch)
        {
            mTable = table;
            mWkInfo = wkInfo;
            mProgressControls = progressControls;
            mOnFillStarted = onFillStarted;
            mOnFillFinished = onFillFinished;
            mOnBranchesLoaded = onBranchesLoaded;
            mOnFillFailed = onFillFailed;
            mGetFilter = getFilter;
            mIsHiddenBranch = isHiddenBranch;
        }

        /// <summary>
        /// Null when the view has no workspace.
        /// </summary>
        internal BranchInfo GetWorkingBranch()
        {
            return mWorkingBranch;
        }

        /// <summary>
        /// Loads the query's branches: the hidden ones are left out, or are the only ones shown
        /// in hidden-branches mode; the filter bar's date filter and users (null: any) narrow the
        /// list further. afterFill runs once the table is filled.
        /// </summary>
        internal void FillView(
            string query,
            List<long> hiddenBranchIds,
            ViewMode viewMode,
            bool showHiddenBranches,
            DateFilter dateFilter,
            List<SEID> owners,
            Action afterFill)
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshingList));
            mOnFillStarted?.Invoke();

            WorkspaceInfo wkInfo = mWkInfo;
            Task.Run(() =>
            {
                ViewQueryResult result = Plastic.API.FindQuery(wkInfo, query);
                BranchInfo workingBranch = wkInfo == null ? null : Plastic.API.GetWorkingBranch(wkInfo);
                return (result, workingBranch);
            }).ContinueWith(task => Dispatcher.UIThread.Post(() =>
            {
                mProgressControls.HideProgress();

                if (task.Exception != null)
                {
                    Exception ex = task.Exception.GetBaseException();
                    mLog.ErrorFormat("The query '{0}' failed: {1}", query, ex.Message);

                    mTable.Fill(new List<BranchTreeNode>(), mGetFilter?.Get());
                    mProgressControls.ShowError(ExceptionsHandler.GetCorrectExceptionMessage(ex));
                    mOnFillFailed?.Invoke(ex);
                    mOnFillFinished?.Invoke();
                    return;
                }

                mWorkingBranch = task.Result.workingBranch;

                List<BranchTreeNode> nodes = new List<BranchTreeNode>();
                foreach (ViewQueryResult.ExtendedRepObjectInfo info in task.Result.result.Objects)
                {
                    BranchInfo branch = (BranchInfo)info.RepObjectInfo;

                    bool bIsHidden = (hiddenBranchIds != null && hiddenBranchIds.Contains(branch.Id)) ||
                        (mIsHiddenBranch != null && mIsHiddenBranch(branch));

                    if (bIsHidden != showHiddenBranches)
                        continue;

                    if (dateFilter != null && (branch.LocalTimeStamp < dateFilter.StartDate ||
                            (dateFilter.EndDateEnabled && branch.LocalTimeStamp > dateFilter.EndDate)))
                        continue;

                    if (owners != null && !owners.Contains(branch.Owner))
                        continue;

                    nodes.Add(new BranchTreeNode(branch, info.RepSpec, GetShortName(branch.Name)));
                }

                mOnBranchesLoaded?.Invoke(nodes.ConvertAll(n => n.BranchInfo), mWorkingBranch);

                mTable.Fill(viewMode == ViewMode.Tree ? BuildTree(nodes) : nodes, mGetFilter?.Get());

                afterFill?.Invoke();
                mOnFillFinished?.Invoke();
            }));
        }

        /// <summary>
        /// Each branch goes under the branch whose name is its name's parent path ("/main" for
        /// "/main/task"); the branches with no such parent are the roots.
        /// </summary>
        static List<BranchTreeNode> BuildTree(List<BranchTreeNode> nodes)
        {
            Dictionary<string, BranchTreeNode> byName = new Dictionary<string, BranchTreeNode>();
            foreach (BranchTreeNode node in nodes)
                byName[node.BranchInfo.Name] = node;

            List<BranchTreeNode> roots = new List<BranchTreeNode>();
            foreach (BranchTreeNode node in nodes)
            {
                string name = node.BranchInfo.Name;
                int index = name.LastIndexOf('/');

                if (index > 0 && byName.TryGetValue(name.Substring(0, index), out BranchTreeNode parent))
                {
                    parent.Children.Add(node);
                    continue;
                }

                roots.Add(node);
            }

            return roots;
        }

        static string GetShortName(string branchName)
        {
            return branchName.Substring(branchName.LastIndexOf('/') + 1);
        }

        BranchInfo mWorkingBranch;

        readonly PlasticTree<BranchTreeNode> mTable;
        readonly WorkspaceInfo mWkInfo;
        readonly IProgressControls mProgressControls;
        readonly Action mOnFillStarted;
        readonly Action mOnFillFinished;
        readonly Action<List<BranchInfo>, BranchInfo> mOnBranchesLoaded;
        readonly Action<Exception> mOnFillFailed;
        readonly IGetFilter mGetFilter;
        readonly Func<BranchInfo, bool> mIsHiddenBranch;

        static readonly ILog mLog = LogManager.GetLogger("FillBranchesView");
    }
}
