/*
 * Shows changesets from one repository through the library's filter bar, query bar and query
 * table. The constructor first writes an example workspace whose selector points at the
 * repository, because the UI configuration, date filter, panels and table are all built on that
 * workspace. When the window opens it loads the default query and calls Refresh. Refresh runs the
 * query, loads the branches and owners, hands them to the filter bar, and then calls ApplyFilter.
 * ApplyFilter narrows the fetched rows in memory by date, branch and user, without querying again.
 * The window passes itself to the panels and the table as the view and the repository source they
 * work with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.DataGrid.Table;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.WorkspaceServer;
using Codice.Utils;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.QueryViews;

using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.Date;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews;

namespace LibraryExample
{
    /// <summary>
    /// A changesets view of an example workspace on a repository: the library's filter bar (with
    /// the buttons of the view type given), its query bar and a query view table of the changesets
    /// that the query finds and the filters leave. The filters and the queries are kept in the
    /// workspace's settings.
    /// </summary>
    class QueryViewWindow : Window,
        FiltersPanel.IFilterableView, IRefreshableView, QueryViewTableDefinition.IGetRepositorySpec
    {
        /// <summary>
        /// Replaced on every ApplyFilter with the changesets currently in the table. It is empty
        /// before the first refresh.
        /// </summary>
        internal List<ChangesetInfo> ShownChangesets { get; private set; } = new List<ChangesetInfo>();
        /// <summary>
        /// Read live from the query bar, so after the window closes it gives the last query shown
        /// there.
        /// </summary>
        internal string Query { get { return mQueryPanel.QueryValue; } }

        internal QueryViewWindow(RepositorySpec repSpec, FilterableViewType viewType)
        {
            mRepSpec = repSpec;
            // The workspace is created first because the UI configuration, date filter and panels
            // below are all built on it.
            mWkInfo = CreateExampleWorkspace(repSpec);
            mConfig = WorkspaceUIConfiguration.Load(mWkInfo);
            mDateConfig = new DateFilterConfig(mWkInfo, viewType);
            // The date filter and the filters panel share this one WorkspaceUIConfiguration
            // instance.
            mDateConfig.SetWorkspaceUIConfiguration(mConfig);

            Title = "Query view: " + repSpec + " (" + viewType + ")";
            Width = 1100;
            Height = 600;

            mFiltersPanel = new FiltersPanel(viewType, this, mWkInfo, repSpec);
            mFiltersPanel.SetWorkspaceUIConfiguration(mConfig);

            // The query bar and the table always use the changesets view. The viewType argument
            // only changes the filter bar and the date filter.
            mQueryPanel = new QueryPanel(mWkInfo, this, ViewType.ChangesetsView, "find changeset");
            mQueryPanel.Show();

            PlasticTableColumn[] columns = QueryViewTableDefinition.BuildColumns(ViewType.ChangesetsView);
            // The cell function returns an array of cells for each column and row. The table's
            // renderer below uses only its first element.
            Func<string, object, AppUiFramework.DataGrid.CellPanels.PlasticTableCell[]> cells =
                QueryViewTableDefinition.BuildCellRenderFunction(this, PlasticImages.Name.Changeset, columns[0].Name);
            mTable = new PlasticTable<object>(
                columns,
                (column, row) => cells(column, row)[0],
                QueryViewTableDefinition.BuildSearchValueFunction(this, columns[0].Name),
                null,
                QueryViewTableDefinition.BuildColumnComparers(ViewType.ChangesetsView, this),
                QueryViewTableDefinition.BuildFilterFunction(this),
                0,
                "No changesets",
                false,
                QueryViewTableDefinition.CHANGESETS_NAME);

            mStatus = new TextBlock { Margin = new Avalonia.Thickness(5) };

            DockPanel content = new DockPanel();
            content.AddChildren(new Control[] { mFiltersPanel, mQueryPanel }, null, mTable.Table, null, new[] { mStatus });
            Content = content;

            Opened += (s, e) =>
            {
                // The default query is loaded before the first Refresh, so the first run uses it
                // rather than an empty query.
                mQueryPanel.LoadDefaultQuery();
                Refresh();
            };
            Closed += (s, e) =>
            {
                // The panels and the table are disposed together when the window closes.
                mFiltersPanel.Dispose();
                mQueryPanel.Dispose();
                mTable.Dispose();
            };
        }

        /// <summary>
        /// Runs the query on the workspace's repository (unless it names another), and fills the
        /// filter bar with the repository's branches and the changesets' owners.
        /// </summary>
        public void Refresh()
        {
            // Takes the query bar's current text into QueryValue before it is read below.
            mQueryPanel.UpdateQuery();

            List<BranchFilterModel> branches;
            try
            {
                // Each result becomes an object row for the table. GetInfo later unwraps it as
                // ExtendedRepObjectInfo.
                mRows = Plastic.API.FindQuery(mWkInfo, mQueryPanel.QueryValue).Objects.ConvertAll(o => (object)o);
                branches = Plastic.API.FindQuery(mWkInfo, "find branch").Objects
                    .ConvertAll(o => new BranchFilterModel((BranchInfo)o.RepObjectInfo));
                // If either query throws, both lists are emptied and the message is shown in the
                // status line in place of the counts. Calls after this block are outside the try.
                mError = null;
            }
            catch (Exception ex)
            {
                mRows = new List<object>();
                branches = new List<BranchFilterModel>();
                mError = ex.Message;
            }

            BranchInfo workingBranch = Plastic.API.GetWorkingBranch(mWkInfo);

            // Users come only from the owners of the fetched rows, one per distinct owner, with
            // names resolved on the repository's server. An owner with no changeset in the result
            // gets no filter button.
            List<UserFilterModel> users = mRows.Select(r => GetInfo(r).Owner).Distinct()
                .Select(owner => new UserFilterModel(new ResolvedUser(owner, Plastic.API.GetUserName(mRepSpec.Server, owner))))
                .ToList();
            string me = UserInfo.Get().GetCurrentUserName();

            // List.Find returns null when nothing matches. So the default user is null when the
            // current user owns none of the rows, and the default branch is null when the
            // workspace has no working branch.
            mFiltersPanel.SetData(
                users, users.Find(u => u.FullName == me),
                branches, branches.Find(b => workingBranch != null && b.Guid == workingBranch.GUID),
                users.ConvertAll(u => new UserFilterModel(u.ResolvedUser)));
            // Runs after SetData, so the saved configuration is applied on top of the data just
            // set.
            mFiltersPanel.LoadConfiguration();

            ApplyFilter();
        }

        /// <summary>
        /// Shows the changesets in the date range, on the checked branches and by the checked
        /// users.
        /// </summary>
        public void ApplyFilter()
        {
            DateFilter date = mDateConfig.GetCurrentFilter();
            // Null when the view type's filter bar has no branch buttons. A null list turns off
            // the branch test below.
            List<long> branches = mFiltersPanel.BranchFilterButtonPanel == null ? null : mFiltersPanel.GetSelectedBranches();
            List<SEID> users = mFiltersPanel.GetSelectedUsers();

            // A row is kept when its local timestamp is at or after StartDate, and not after
            // EndDate when the end date is enabled. Its branch must be among the selected
            // branches, and its owner among the selected users. If no user is selected, no row
            // passes.
            List<object> shown = mRows.FindAll(row =>
            {
                // The cast holds because every row comes from the changeset query that Refresh
                // runs.
                ChangesetInfo changeset = (ChangesetInfo)GetInfo(row);
                return (date == null || (changeset.LocalTimeStamp >= date.StartDate &&
                        (!date.EndDateEnabled || changeset.LocalTimeStamp <= date.EndDate)))
                    && (branches == null || branches.Contains(changeset.BranchId))
                    && users.Contains(changeset.Owner);
            });

            ShownChangesets = shown.ConvertAll(row => (ChangesetInfo)GetInfo(row));
            mTable.FillEntriesAndSelectRows(shown, null, null);
            // For example, "12 of 40 changesets" when 12 of 40 fetched rows pass. An error message
            // from Refresh takes the place of the counts.
            mStatus.Text = mError ?? shown.Count + " of " + mRows.Count + " changesets";
        }

        public bool ApplyDateFilter(DateFilter oldFilter, DateFilter newFilter)
        {
            // Both filter arguments are ignored. ApplyFilter reads the current date filter from
            // mDateConfig.
            ApplyFilter();
            return true;
        }

        /// <summary>
        /// Gives the table definition the repository this window was opened on.
        /// </summary>
        RepositorySpec QueryViewTableDefinition.IGetRepositorySpec.Get()
        {
            return mRepSpec;
        }

        static RepObjectInfo GetInfo(object row)
        {
            return ((ViewQueryResult.ExtendedRepObjectInfo)row).RepObjectInfo;
        }

        /// <summary>
        /// The example's workspace, on the repository's main branch; its settings stay from a run
        /// to the next.
        /// </summary>
        static WorkspaceInfo CreateExampleWorkspace(RepositorySpec repSpec)
        {
            // The fixed name, folder and ID mean each run opens the same workspace, so its saved
            // filters and queries are found again.
            WorkspaceInfo result = new WorkspaceInfo(
                "example", UserConfigFolder.GetSubFolder("example-workspace"), EXAMPLE_WORKSPACE_ID);

            // CreateDirectory does nothing if the folder exists. The selector is rewritten on
            // every construction, so the workspace points at the repository passed in, on path "/"
            // and smart branch "/main".
            string metadata = WorkspaceConfigFile.GetPlasticWkConfigPath(result);
            Directory.CreateDirectory(metadata);
            WorkspaceDataStore.WriteSelectorToFile(
                "repository \"" + repSpec + "\"\n  path \"/\"\n    smartbranch \"/main\"\n",
                Path.Combine(metadata, "selector"));

            return result;
        }

        List<object> mRows = new List<object>();
        string mError;

        readonly RepositorySpec mRepSpec;
        readonly WorkspaceInfo mWkInfo;
        readonly WorkspaceUIConfiguration mConfig;
        readonly IFilterConfig<DateFilter> mDateConfig;
        readonly FiltersPanel mFiltersPanel;
        readonly QueryPanel mQueryPanel;
        readonly PlasticTable<object> mTable;
        readonly TextBlock mStatus;

        static readonly Guid EXAMPLE_WORKSPACE_ID = new Guid("6f1c2b0e-5a3d-4e8f-9b71-2c4d8e0f1a93");
    }
}
