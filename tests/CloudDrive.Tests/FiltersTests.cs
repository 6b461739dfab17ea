using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Xunit;

using static CloudDrive.Tests.Ui;

using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;
using Codice.Utils;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.Branch;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.Date;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.List;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews;
using StandInServer;

namespace CloudDrive.Tests
{
    public class FiltersTests
    {
        public FiltersTests()
        {
            // Each test gets its own config folder, so saved filters and query history from one
            // test never reach another.
            UserConfigFolder.Initialize(StartupTests.NewFolder());
            mWkInfo = new WorkspaceInfo("wk", StartupTests.NewFolder(), Guid.NewGuid());
            // mConfig is the object handed to the panels. Tests compare it with a fresh Load to
            // check that a change was both applied and saved.
            mConfig = WorkspaceUIConfiguration.Load(mWkInfo);

            string store = StartupTests.NewFolder();
            Environment.SetEnvironmentVariable(StandInStore.DIR_ENV_VARIABLE, store);
            // Ids 7 and 8 match the SEIDs used in Build, and the "You" filter expects 7.
            File.WriteAllText(Path.Combine(store, "users.txt"), "alice\t7\nbob\t8\n");
            string repository = Path.Combine(store, "organizations", "acme", "repositories", "docs");
            Directory.CreateDirectory(repository);
            File.WriteAllText(Path.Combine(repository, "repository.txt"), "1\t" + Guid.NewGuid() + "\n");
            // Fields are id, name, guid, owner, date, head changeset and comment. /main is id 1
            // with head 10, and /main/fix is id 5 with head 9.
            File.WriteAllText(Path.Combine(repository, "branches.txt"),
                "1\t/main\t" + Guid.NewGuid() + "\talice\t2024-01-02T10:00:00Z\t10\tmain\n" +
                "5\t/main/fix\t" + Guid.NewGuid() + "\tbob\t2024-03-04T10:00:00Z\t9\ta fix\n");
            // Fields are id, branch, parent, date, owner and comment. Changeset 9 is on branch 5,
            // and changeset 10 on branch 1 is commented "merged". Queries return 9 first, as
            // rows[0].
            File.WriteAllText(Path.Combine(repository, "changesets.txt"),
                "9\t5\t0\t2024-03-05T10:00:00Z\tbob\tthe fix\n10\t1\t9\t2024-03-06T10:00:00Z\talice\tmerged\n");
        }

        [AvaloniaFact]
        public void DateFilterAppliesAPeriodOrTwoDatesAndClears()
        {
            DateFilterButtonPanel date = Build(FilterableViewType.BranchesView).DateFilterButtonPanel;

            // A period sets only the start: today minus 15 days.
            Click(FindButton(date.FilterPopup, "Last 15 days"));
            Assert.Equal(DateTime.Today.AddDays(-15), mView.Date.StartDate);
            Assert.Equal("Last 15 days", date.FilterButton.FilterText);

            date.FilterPopup.InitialDateTextBox.Text = new DateTime(2024, 3, 1).ToShortDateString();
            EndDateTextBox(date.FilterPopup).Text = new DateTime(2024, 3, 10).ToShortDateString();
            // Lets the popup take in both typed dates before the range option is checked and
            // applied.
            Dispatcher.UIThread.RunJobs();
            RadioButton range = (RadioButton)FindButton(date.FilterPopup, "Date range");
            range.IsChecked = true;
            Click(date.FilterPopup.ApplyButton);

            Assert.Equal(new DateTime(2024, 3, 1), mView.Date.StartDate);
            // The end is moved to the last tick of its day, so a range ending on the 10th still
            // covers all of that day.
            Assert.Equal(new DateTime(2024, 3, 10).AddDays(1).AddTicks(-1), mView.Date.EndDate);
            // Applying also saves: the reloaded configuration's date filter equals the view's.
            Assert.Equal(mView.Date, WorkspaceUIConfiguration.Load(mWkInfo).BranchesViewFilters.DateFilter);
            Assert.Contains(" - ", date.FilterButton.FilterText);

            // Clearing resets everything: the view's date, the configuration's filter, the button
            // text and the tooltip.
            Click(ClearButton(date.FilterButton));
            Assert.Null(mView.Date);
            Assert.Null(mConfig.BranchesViewFilters.DateFilter);
            Assert.Empty(date.FilterButton.FilterText);
            Assert.Null(date.FilterButton.FilterTooltipText);
        }

        [AvaloniaFact]
        public void BranchFilterSearchesSelectsOnlyOrAllTheWorkingBranchAndResets()
        {
            FiltersPanel panel = Build(FilterableViewType.BranchesView);
            ListFilterButtonPanel<BranchFilterModel, BranchFilter> branch = panel.BranchFilterButtonPanel;
            // The panel is put in a shown window and the flyout opened, because Rows searches the
            // visual tree, which holds the popup rows only while the flyout is shown.
            Open(panel, branch.FilterFlyout, branch.FilterButton);

            ((TextBox)branch.FilterPopup.GetLogicalDescendants().OfType<FilterEntry>().Single().Child).Text = "FI";
            RunJobsUntil(() => Rows(branch.FilterPopup).Length == 1);

            // "Only" keeps branch 5, and the button shows its last name part, "fix".
            Click(Rows(branch.FilterPopup)[0].OnlyAllButton);
            Assert.Equal(new[] { 5L }, panel.GetSelectedBranches());
            Assert.Equal("fix", branch.FilterButton.FilterText);

            // The same button now means "All": clicking it removes the branch filter, leaving null
            // rather than a list of every branch.
            Click(Rows(branch.FilterPopup)[0].OnlyAllButton);
            Assert.Null(mConfig.BranchesViewFilters.BranchFilter);

            // The working branch is branches[0] from Build, id 1. The searched row, /main/fix, is
            // then shown unchecked.
            Click(branch.FilterPopup.FilterCurrentObjectButton);
            Assert.Equal(new[] { 1L }, panel.GetSelectedBranches());
            Assert.Equal("Working branch", mConfig.BranchesViewFilters.BranchFilter.FilterName);
            Assert.False(Rows(branch.FilterPopup)[0].CheckBox.IsChecked);

            // Reset selects both branches again and leaves no saved branch filter.
            Click(FindButton(branch.FilterPopup, "Reset"));
            Assert.Equal(new[] { 1L, 5L }, panel.GetSelectedBranches());
            Assert.Null(mConfig.BranchesViewFilters.BranchFilter);
        }

        [AvaloniaFact]
        public void UserFilterYouKeepsOnlyTheCallingUser()
        {
            FiltersPanel panel = Build(FilterableViewType.ChangesetsView);

            // "You" is users[0] as passed to SetData, so the selection is the SEID with id 7.
            Click(panel.UserFilterButtonPanel.FilterPopup.FilterCurrentObjectButton);

            Assert.Equal(new[] { new SEID("7", false) }, panel.GetSelectedUsers());
            Assert.Equal("You", panel.UserFilterButtonPanel.FilterButton.FilterText);
            Assert.Equal("You", WorkspaceUIConfiguration.Load(mWkInfo).ChangesetsViewFilters.UserFilter.FilterName);
        }

        [AvaloniaFact]
        public void ReviewerFilterUnassignedHoldsNoReviewer()
        {
            ListFilterButtonPanel<UserFilterModel, UserFilter> reviewer =
                Build(FilterableViewType.CodeReviewsView).ReviewerFilterButtonPanel;

            // Unassigned is kept as a filter with an empty id list, unlike a cleared filter, which
            // is null.
            Click(FindButton(reviewer.FilterPopup, "Unassigned"));

            Assert.Empty(mConfig.CodeReviewsViewFilters.ReviewerFilter.Ids);
            Assert.Empty(reviewer.FilterPopup.FilterList.GetSelected());
            Assert.Equal("Unassigned", reviewer.FilterButton.FilterText);
        }

        [AvaloniaFact]
        public void StatusFilterKeepsOneStatusAtLeastAndClearsToAll()
        {
            FiltersPanel panel = Build(FilterableViewType.CodeReviewsView);
            PlasticAvalonia.WorkspaceWindow.Views.Filters.Status.StatusFilterPopup status =
                panel.StatusFilterButtonPanel.FilterPopup;

            // Each box is set unchecked and then clicked, in order. Afterwards only ReworkRequired
            // is expected in the filter, and its box is still checked.
            foreach (CheckBox checkBox in new[] { status.UnderReviewCheckBox, status.ReviewedCheckBox, status.ReworkRequiredCheckBox })
            {
                checkBox.IsChecked = false;
                Click(checkBox);
            }

            Assert.True(status.ReworkRequiredCheckBox.IsChecked);
            Assert.Equal(CodeReviewStatus.ReworkRequired, WorkspaceUIConfiguration.Load(mWkInfo).CodeReviewsViewFilters.StatusFilter);
            // ReworkRequired is labelled "Rejected" on the button.
            Assert.Equal("Rejected", panel.StatusFilterButtonPanel.FilterButton.FilterText);

            Click(ClearButton(panel.StatusFilterButtonPanel.FilterButton));
            // Clearing the status filter selects all three statuses instead of leaving it null.
            Assert.True(mConfig.CodeReviewsViewFilters.StatusFilter.HasAllFlags(
                CodeReviewStatus.UnderReview | CodeReviewStatus.Reviewed | CodeReviewStatus.ReworkRequired));
        }

        [AvaloniaFact]
        public void OtherOptionsAreSavedAndCleared()
        {
            FiltersPanel panel = Build(FilterableViewType.BranchExplorerView);
            ToggleSwitch related = panel.OtherFilterButtonPanel.FilterPopup.RelatedToggleSwitch;

            related.IsChecked = true;
            Click(related);
            // The option is checked through a fresh Load, so it must have been saved to disk.
            Assert.True(WorkspaceUIConfiguration.Load(mWkInfo).DisplayOptions.ShowRelatedBranches);
            Assert.Equal("Related branches", panel.OtherFilterButtonPanel.FilterButton.FilterText);

            Click(ClearButton(panel.OtherFilterButtonPanel.FilterButton));
            Assert.False(WorkspaceUIConfiguration.Load(mWkInfo).DisplayOptions.ShowRelatedBranches);
            Assert.False(related.IsChecked);
        }

        [AvaloniaFact]
        public void SavedFilterIsAppliedRenamedAndDeleted()
        {
            FiltersPanel panel = Build(FilterableViewType.BranchesView);
            ListFilterButtonPanel<BranchFilterModel, BranchFilter> branch = panel.BranchFilterButtonPanel;
            Open(panel, branch.FilterFlyout, branch.FilterButton);

            // The working-branch filter is saved, then reset, so that applying the saved item
            // visibly changes the selection back to branch 1.
            Click(branch.FilterPopup.FilterCurrentObjectButton);
            Click(FindButton(branch.FilterPopup, "Save filter"));
            Click(FindButton(branch.FilterPopup, "Reset"));

            Click(SavedItem(branch).FilterButton);
            Assert.Equal(new[] { 1L }, panel.GetSelectedBranches());
            Assert.Equal("main", branch.FilterButton.FilterText);

            SavedFiltersPanel<BranchFilter>.SavedFilterItem item = SavedItem(branch);
            // The menu items' click event is raised directly, without opening their menu.
            item.RenameMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            item.EditFilterTextBox.Text = "trunk";
            Click(item.SaveButton);
            Assert.Equal("trunk", branch.FilterButton.FilterText);
            // The rename reaches both the button and the saved list, which still holds exactly one
            // filter.
            Assert.Equal("trunk", WorkspaceUIConfiguration.Load(mWkInfo).BranchFilters.Single().FilterName);

            SavedItem(branch).DeleteMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            Assert.Empty(WorkspaceUIConfiguration.Load(mWkInfo).BranchFilters);
        }

        [AvaloniaFact]
        public void FilterBarHasItsViewsButtonsAndOneBranchExplorerSlot()
        {
            FiltersPanel explorer = Build(FilterableViewType.BranchExplorerView);
            FiltersPanel reviews = Build(FilterableViewType.CodeReviewsView);

            // The branch explorer has the other-options filter but no status filter. Code reviews
            // have a reviewer filter but no branch filter, and the history view has no date
            // filter.
            Assert.NotNull(explorer.OtherFilterButtonPanel);
            Assert.Null(explorer.StatusFilterButtonPanel);
            Assert.Null(reviews.BranchFilterButtonPanel);
            Assert.NotNull(reviews.ReviewerFilterButtonPanel);
            Assert.Null(Build(FilterableViewType.HistoryView).DateFilterButtonPanel);

            // Filters set in the branch explorer view are saved under MainView for the date and
            // under BranchesExplorer for the branch, which is why they are read back through
            // configs of those types.
            Click(FindButton(explorer.DateFilterButtonPanel.FilterPopup, "Last week"));
            Click(explorer.BranchFilterButtonPanel.FilterPopup.FilterCurrentObjectButton);

            IFilterConfig<DateFilter> mainView = new DateFilterConfig(mWkInfo, FilterableViewType.MainView);
            IFilterConfig<BranchFilter> branchesExplorer = new BranchFilterConfig(mWkInfo, FilterableViewType.BranchesExplorer);
            mainView.SetWorkspaceUIConfiguration(WorkspaceUIConfiguration.Load(mWkInfo));
            branchesExplorer.SetWorkspaceUIConfiguration(WorkspaceUIConfiguration.Load(mWkInfo));
            Assert.Equal(SinceTimeType.Week, mainView.GetCurrentFilter().SinceTimeType);
            Assert.Equal("Working branch", branchesExplorer.GetCurrentFilter().FilterName);
        }

        [AvaloniaFact]
        public void QueryBarRunsTheQueryAndKeepsItsHistory()
        {
            const string QUERY = "find changeset on repository 'docs@acme@cloud'";
            QueryView view = new QueryView(mWkInfo);
            QueryPanel panel = view.Panel = new QueryPanel(mWkInfo, view, ViewType.ChangesetsView, "find changeset");

            // The default query is loaded first and the store query second, so the history holds
            // both, newest first.
            panel.LoadDefaultQuery();
            panel.LoadQuery(QUERY);
            Click(panel.ExecuteButton);

            Assert.Equal(2, view.Found.Count);
            Assert.Equal(new[] { QUERY, "find changeset" },
                ViewQueryStorer.Get(mWkInfo).GetQueriesOrderedByDate(ViewType.ChangesetsView));

            // The store query becomes the default before the history is cleared. Reset then
            // restores it and runs it again, still finding both changesets.
            Click(FindButton(panel, "Set as default"));
            Click(panel.ClearHistoryButton);
            Assert.Empty(ViewQueryStorer.Get(mWkInfo).GetQueriesOrderedByDate(ViewType.ChangesetsView));

            panel.Query.Text = "find changeset where nothing";
            Click(panel.ResetQueryButton);
            Assert.Equal(QUERY, panel.Query.Text);
            Assert.Equal(2, view.Found.Count);
        }

        [AvaloniaFact]
        public void ChangesetTableShowsSortsAndFiltersItsCells()
        {
            QueryView view = new QueryView(mWkInfo);
            PlasticTableColumn[] columns = QueryViewTableDefinition.BuildColumns(ViewType.ChangesetsView);
            // The rows are the store's two changesets, changeset 9 then changeset 10, the same
            // objects the view would show.
            List<object> rows = Plastic.API.FindQuery(mWkInfo, "find changeset on repository 'docs@acme@cloud'")
                .Objects.ConvertAll(o => (object)o);
            Func<string, object, PlasticTableCell[]> cells = QueryViewTableDefinition.BuildCellRenderFunction(
                view, PlasticImages.Name.Changeset, columns[0].Name);
            Dictionary<string, IComparer<object>> comparers =
                QueryViewTableDefinition.BuildColumnComparers(ViewType.ChangesetsView, view);

            Assert.Equal(new[] { "Name", "Creation date", "Created by", "Comment", "Branch", "Repository", "GUID" },
                columns.Select(c => c.Name));
            // Owner id 8 in changesets.txt is shown as "bob" from users.txt, and branch 5 is shown
            // by its full name.
            Assert.Equal(new[] { "9", "bob", "/main/fix" }, new[] { "Name", "Created by", "Branch" }.Select(c => cells(c, rows[0])[0].Text));
            Assert.Equal(PlasticTableCell.StyleType.BranchOrigin, cells("Name", rows[0])[0].Style);
            Assert.Equal(PlasticTableCell.StyleType.Dimmed, cells("Comment", rows[0])[0].Style);

            // Name compares numerically, so 9 sorts before 10. Created by compares names, so "bob"
            // sorts after "alice".
            Assert.True(comparers["Name"].Compare(rows[0], rows[1]) < 0);
            Assert.True(comparers["Created by"].Compare(rows[0], rows[1]) > 0);
            // The filter text matches changeset 10's comment "merged" regardless of case.
            Assert.Equal(new[] { rows[1] }, QueryViewTableDefinition.BuildFilterFunction(view)("MERGED", rows));
        }

        FiltersPanel Build(FilterableViewType viewType)
        {
            // One list serves both as users and as reviewers. users[0] is the calling user, and
            // branches[0] is the working branch.
            List<UserFilterModel> users = new List<UserFilterModel>
            {
                new UserFilterModel(new ResolvedUser(new SEID("7", false), "alice")),
                new UserFilterModel(new ResolvedUser(new SEID("8", false), "bob"))
            };
            List<BranchFilterModel> branches = new List<BranchFilterModel>
            {
                new BranchFilterModel(new BranchInfo { Id = 1, Name = "/main", GUID = Guid.NewGuid() }),
                new BranchFilterModel(new BranchInfo { Id = 5, Name = "/main/fix", GUID = Guid.NewGuid() })
            };

            // The configuration and the data are set before LoadConfiguration, in this order, for
            // every view type the tests build.
            FiltersPanel result = new FiltersPanel(viewType, mView, mWkInfo, REP_SPEC);
            result.SetWorkspaceUIConfiguration(mConfig);
            result.SetData(users, users[0], branches, branches[0], users);
            result.LoadConfiguration();
            return result;
        }

        static void Open(FiltersPanel panel, Flyout flyout, Button button)
        {
            new Window { Content = panel }.Show();
            flyout.ShowAt(button);
        }

        static FilterListItem<BranchFilterModel>[] Rows(Control popup)
        {
            return popup.GetVisualDescendants().OfType<FilterListItem<BranchFilterModel>>().ToArray();
        }

        /// <summary>
        /// The one saved filter of the list, with its popup open.
        /// </summary>
        static SavedFiltersPanel<BranchFilter>.SavedFilterItem SavedItem(ListFilterButtonPanel<BranchFilterModel, BranchFilter> branch)
        {
            // The flyout is opened again on each call, and the list must hold exactly one item
            // bound to a BranchFilter; other items in the list are skipped.
            branch.FilterFlyout.ShowAt(branch.FilterButton);
            RunJobsUntil(() => SavedItems(branch.FilterPopup).Length == 1);
            return SavedItems(branch.FilterPopup)[0];
        }

        static SavedFiltersPanel<BranchFilter>.SavedFilterItem[] SavedItems(Control popup)
        {
            return popup.GetVisualDescendants().OfType<SavedFiltersPanel<BranchFilter>.SavedFilterItem>()
                .Where(i => i.DataContext is BranchFilter).ToArray();
        }

        static TextBox EndDateTextBox(DateFilterPopup popup)
        {
            // The end-date box is the first TextBox in the popup that is not the start-date box.
            return popup.GetLogicalDescendants().OfType<TextBox>().First(t => t != popup.InitialDateTextBox);
        }

        static Button ClearButton(AppUiFramework.Controls.FilterButton filterButton)
        {
            // The clear button is the filter button's only Button, and Single throws if there are
            // none or several.
            return filterButton.GetLogicalDescendants().OfType<Button>().Single();
        }

        /// <summary>
        /// The view records the date filter it receives and accepts it by returning true.
        /// ApplyFilter does nothing, since the tests read the panel and the configuration instead.
        /// </summary>
        class FilterableView : FiltersPanel.IFilterableView
        {
            internal DateFilter Date;

            public void ApplyFilter()
            {
            }

            public bool ApplyDateFilter(DateFilter oldFilter, DateFilter newFilter)
            {
                Date = newFilter;
                return true;
            }
        }

        /// <summary>
        /// Runs the query bar's query on the store when refreshed.
        /// </summary>
        class QueryView : IRefreshableView, QueryViewTableDefinition.IGetRepositorySpec
        {
            internal QueryPanel Panel;
            internal List<ViewQueryResult.ExtendedRepObjectInfo> Found;

            internal QueryView(WorkspaceInfo wkInfo)
            {
                mWkInfo = wkInfo;
            }

            public void Refresh()
            {
                // The panel's current text is read first, then run on the store. Panel must
                // therefore be set before the first Refresh.
                Panel.UpdateQuery();
                Found = Plastic.API.FindQuery(mWkInfo, Panel.QueryValue).Objects;
            }

            public RepositorySpec Get()
            {
                return REP_SPEC;
            }

            readonly WorkspaceInfo mWkInfo;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly WorkspaceUIConfiguration mConfig;
        readonly FilterableView mView = new FilterableView();

        /// <summary>
        /// docs@acme@cloud names the repository written to the store in the constructor.
        /// </summary>
        static readonly RepositorySpec REP_SPEC = new RepositorySpec { Name = "docs", Server = "acme@cloud" };
    }
}
