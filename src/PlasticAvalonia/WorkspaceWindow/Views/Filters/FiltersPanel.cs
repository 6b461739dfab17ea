/*
 * Builds the "filter by" bar for a filterable view and holds the filter button panels that belong
 * to it. The constructor hands the view type to BuildComponents, which decides which panels to
 * create and writes them straight into the fields through out parameters. A panel that is not
 * built for a view type stays null. Every later method therefore null-checks it, except the user
 * panel, which every view type gets. The public methods pass configuration, data, loading and
 * disposal on to whichever panels exist, and read selections back from the branch and user lists.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Layout;

using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;

using PlasticAvalonia.WorkspaceWindow.Views.Filters.Branch;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.Date;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.List;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.Status;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.User;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;
using static PlasticGui.PlasticLocalization;
using Controls = AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    /// <summary>
    /// A DockPanel that holds a label followed by a wrap panel of filter buttons, with up to seven
    /// sub-panels chosen by view type.
    /// </summary>
    class FiltersPanel : DockPanel
    {
        /// <summary>
        /// The accessors return the fields as they are, so a caller may get null for any panel
        /// except the user panel when the view type does not show it.
        /// </summary>
        internal DateFilterButtonPanel DateFilterButtonPanel { get { return mDateFilterButtonPanel; } }
        internal ListFilterButtonPanel<BranchFilterModel, BranchFilter> BranchFilterButtonPanel { get { return mBranchFilterButtonPanel; } }
        internal ListFilterButtonPanel<UserFilterModel, UserFilter> UserFilterButtonPanel { get { return mUserFilterButtonPanel; } }
        internal Other.OtherFilterButtonPanel OtherFilterButtonPanel { get { return mOtherFilterButtonPanel; } }
        internal StatusFilterButtonPanel StatusFilterButtonPanel { get { return mStatusFilterButtonPanel; } }
        /// <summary>
        /// The reviewer and reviewers-status panels exist only for CodeReviewsView and are null for
        /// every other view type.
        /// </summary>
        internal ListFilterButtonPanel<UserFilterModel, UserFilter> ReviewerFilterButtonPanel { get { return mReviewerFilterButtonPanel; } }
        internal StatusFilterButtonPanel ReviewersStatusFilterButtonPanel { get { return mReviewersStatusFilterButtonPanel; } }

        internal FiltersPanel(
            FilterableViewType viewType,
            IFilterableView filterableView,
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec)
        {
            // The out arguments are the backing fields themselves, so the constructor stores
            // nothing after this call.
            BuildComponents(
                wkInfo,
                repSpec,
                viewType,
                filterableView,
                out mDateFilterButtonPanel,
                out mBranchFilterButtonPanel,
                out mUserFilterButtonPanel,
                out mOtherFilterButtonPanel,
                out mStatusFilterButtonPanel,
                out mReviewerFilterButtonPanel,
                out mReviewersStatusFilterButtonPanel);
        }

        /// <summary>
        /// Passes one workspace configuration to each existing panel. The two status panels do not
        /// take it raw: each gets its own wrapper type.
        /// </summary>
        internal void SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            if (mDateFilterButtonPanel != null)
            {
                mDateFilterButtonPanel.SetWorkspaceUIConfiguration(config);
            }

            if (mBranchFilterButtonPanel != null)
            {
                mBranchFilterButtonPanel.SetWorkspaceUIConfiguration(config);
            }

            // No null check here, because BuildComponents creates the user panel unconditionally.
            mUserFilterButtonPanel.SetWorkspaceUIConfiguration(config);

            if (mOtherFilterButtonPanel != null)
            {
                mOtherFilterButtonPanel.SetWorkspaceUIConfiguration(config);
            }

            if (mStatusFilterButtonPanel != null)
            {
                // The plain status panel wraps the configuration in StatusFilterConfiguration,
                // while the reviewers-status panel below uses ReviewersStatusFilterConfiguration,
                // so the two keep separate settings.
                mStatusFilterButtonPanel.SetConfiguration(new StatusFilterConfiguration(config));
            }

            if (mReviewerFilterButtonPanel != null)
            {
                mReviewerFilterButtonPanel.SetWorkspaceUIConfiguration(config);
            }

            if (mReviewersStatusFilterButtonPanel != null)
            {
                mReviewersStatusFilterButtonPanel.SetConfiguration(new ReviewersStatusFilterConfiguration(config));
            }
        }

        /// <summary>
        /// Asks each existing panel to load its stored filters. The "other" panel exposes
        /// LoadOtherFilters rather than LoadFilters.
        /// </summary>
        internal void LoadConfiguration()
        {
            if (mDateFilterButtonPanel != null)
            {
                mDateFilterButtonPanel.LoadFilters();
            }

            if (mBranchFilterButtonPanel != null)
            {
                mBranchFilterButtonPanel.LoadFilters();
            }

            mUserFilterButtonPanel.LoadFilters();

            if (mOtherFilterButtonPanel != null)
            {
                mOtherFilterButtonPanel.LoadOtherFilters();
            }

            if (mStatusFilterButtonPanel != null)
            {
                mStatusFilterButtonPanel.LoadFilters();
            }

            if (mReviewerFilterButtonPanel != null)
            {
                mReviewerFilterButtonPanel.LoadFilters();
            }

            if (mReviewersStatusFilterButtonPanel != null)
            {
                mReviewersStatusFilterButtonPanel.LoadFilters();
            }
        }

        /// <summary>
        /// Fills the list panels with their choices. The working branch and the current user are
        /// passed along with each list. Reviewers are optional and reuse currentUser as their
        /// default.
        /// </summary>
        internal void SetData(
            List<UserFilterModel> users,
            UserFilterModel currentUser,
            List<BranchFilterModel> branches,
            BranchFilterModel workingBranch,
            List<UserFilterModel> reviewers = null)
        {
            if (mBranchFilterButtonPanel != null)
            {
                mBranchFilterButtonPanel.SetData(branches, workingBranch);
            }

            mUserFilterButtonPanel.SetData(users, currentUser);

            // Leaving reviewers null skips only the reviewer panel. Branch and user data have
            // already been set at this point.
            if (reviewers == null)
            {
                return;
            }

            if (mReviewerFilterButtonPanel != null)
            {
                mReviewerFilterButtonPanel.SetData(reviewers, currentUser);
            }
        }

        /// <summary>
        /// Returns branch ids rather than models, taken from the selected items in the order
        /// GetSelected yields them. Attributes and code reviews views have no branch panel, so they
        /// always get an empty list.
        /// </summary>
        internal List<long> GetSelectedBranches()
        {
            if (mBranchFilterButtonPanel == null)
            {
                return new List<long>();
            }

            return mBranchFilterButtonPanel.FilterPopup.FilterList
                .GetSelected()
                .Select(branch => branch.BranchId)
                .ToList();
        }

        /// <summary>
        /// Maps each selected user model to its resolved SEID. The user panel always exists, so no
        /// empty fallback is needed.
        /// </summary>
        internal List<SEID> GetSelectedUsers()
        {
            return mUserFilterButtonPanel.FilterPopup.FilterList
                .GetSelected()
                .Select(user => user.ResolvedUser.User)
                .ToList();
        }

        /// <summary>
        /// Not an IDisposable implementation, so callers have to invoke it explicitly. Panels that
        /// were never built are skipped.
        /// </summary>
        internal void Dispose()
        {
            if (mDateFilterButtonPanel != null)
            {
                mDateFilterButtonPanel.Dispose();
            }

            if (mBranchFilterButtonPanel != null)
            {
                mBranchFilterButtonPanel.Dispose();
            }

            mUserFilterButtonPanel.Dispose();

            if (mReviewerFilterButtonPanel != null)
            {
                mReviewerFilterButtonPanel.Dispose();
            }

            if (mOtherFilterButtonPanel != null)
            {
                mOtherFilterButtonPanel.Dispose();
            }

            if (mStatusFilterButtonPanel != null)
            {
                mStatusFilterButtonPanel.Dispose();
            }

            if (mReviewersStatusFilterButtonPanel != null)
            {
                mReviewersStatusFilterButtonPanel.Dispose();
            }
        }

        /// <summary>
        /// Derives which panels to show, and how they behave, from viewType alone. For example,
        /// CodeReviewsView gets a date panel labelled as modification date, no branch panel, a user
        /// panel labelled as author, then status, reviewer and a hidden reviewers-status panel.
        /// BranchExplorerView gets date, branch, user and other.
        /// </summary>
        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            FilterableViewType viewType,
            IFilterableView filterableView,
            out DateFilterButtonPanel dateFilterButtonPanel,
            out ListFilterButtonPanel<BranchFilterModel, BranchFilter> branchFilterButtonPanel,
            out ListFilterButtonPanel<UserFilterModel, UserFilter> userFilterButtonPanel,
            out Other.OtherFilterButtonPanel otherFilterButtonPanel,
            out StatusFilterButtonPanel statusFilterButtonPanel,
            out ListFilterButtonPanel<UserFilterModel, UserFilter> reviewerFilterButtonPanel,
            out StatusFilterButtonPanel reviewersStatusFilterButtonPanel)
        {
            // History and shelves views get no date filter.
            bool bDisplayDateFilter =
                    viewType != FilterableViewType.HistoryView &&
                    viewType != FilterableViewType.ShelvesView;

            // Attributes and code reviews views get no branch filter.
            bool bDisplayBranchFilter =
                    viewType != FilterableViewType.AttributesView &&
                    viewType != FilterableViewType.CodeReviewsView;
            // Only the branch explorer gets the "other" filter panel.
            bool bDisplayOtherFilter = viewType == FilterableViewType.BranchExplorerView;
            // The status, reviewer and reviewers-status panels all appear together, and only for
            // the code reviews view.
            bool bDisplayStatusFilter = viewType == FilterableViewType.CodeReviewsView;
            bool bDisplayReviewerFilter = viewType == FilterableViewType.CodeReviewsView;
            bool bDisplayReviewersStatusFilter = viewType == FilterableViewType.CodeReviewsView;

            // The date button's clear action is offered everywhere except incoming changes and
            // changesets.
            bool bAllowClearDateFilter =
                    viewType != FilterableViewType.IncomingChangesView &&
                    viewType != FilterableViewType.ChangesetsView;
            // The branch, user and reviewer panels apply a selection at once everywhere except
            // in the incoming changes view.
            bool bApplyOnSelectionChanged =
                    viewType != FilterableViewType.IncomingChangesView;

            // Gives the bar a minimum height of 32 whatever panels it ends up holding.
            MinHeight = 32;

            TextBlock labelFilterBy = Controls.TextBlocks.CreateTextBlock(GetString(PlasticLocalization.Name.LABEL_FILTER_BY));
            labelFilterBy.VerticalAlignment = VerticalAlignment.Center;

            // The wrap panel lets the buttons flow onto further rows when space runs out. Their
            // visual order follows the Add calls: date, branch, user, other, status, reviewer,
            // reviewers status.
            WrapPanel filterControlsWrapPanel = new WrapPanel();
            filterControlsWrapPanel.VerticalAlignment = VerticalAlignment.Center;

            // Each out parameter must be assigned on every path, so panels that are not displayed
            // are set to null explicitly before their condition is checked.
            dateFilterButtonPanel = null;
            if (bDisplayDateFilter)
            {
                // The date config is keyed by workspace and view type, so each view keeps its own
                // date setting.
                dateFilterButtonPanel = new DateFilterButtonPanel(
                    repSpec,
                    filterableView,
                    new DateFilterConfig(wkInfo, viewType),
                    viewType == FilterableViewType.CodeReviewsView ?
                        GetString(PlasticLocalization.Name.MODIFICATION_DATE_LABEL) :
                        GetString(PlasticLocalization.Name.DATE_CAPITAL_LABEL),
                    bAllowClearDateFilter);

                filterControlsWrapPanel.Children.Add(dateFilterButtonPanel);
            }

            branchFilterButtonPanel = null;
            if (bDisplayBranchFilter)
            {
                // The branch panel gets the working-branch switch text as its third string and
                // empty strings for the last two text arguments, which the reviewer panel fills
                // with tooltips.
                branchFilterButtonPanel = new ListFilterButtonPanel<BranchFilterModel, BranchFilter>(
                    GetString(PlasticLocalization.Name.BRANCHES_LABEL),
                    GetString(PlasticLocalization.Name.FILTERS_BRANCH_BUTTON),
                    GetString(PlasticLocalization.Name.WORKING_BRANCH_SWITCH_FILTERS),
                    string.Empty,
                    string.Empty,
                    repSpec,
                    filterableView,
                    new BranchFilterOperations(),
                    new BranchFilterConfig(wkInfo, viewType),
                    bApplyOnSelectionChanged);

                filterControlsWrapPanel.Children.Add(branchFilterButtonPanel);
            }

            // The user panel gets a tooltip for its "you" button only in the incoming changes
            // view, and null everywhere else.
            userFilterButtonPanel = new ListFilterButtonPanel<UserFilterModel, UserFilter>(
                viewType == FilterableViewType.CodeReviewsView ?
                    GetString(PlasticLocalization.Name.AUTHOR_LABEL) :
                    GetString(PlasticLocalization.Name.USERS_LABEL),
                GetString(PlasticLocalization.Name.YOU_FILTER_BUTTON),
                viewType == FilterableViewType.IncomingChangesView ?
                    GetString(PlasticLocalization.Name.INCOMING_YOU_BUTTON_TOOLTIP) :
                    null,
                string.Empty,
                string.Empty,
                repSpec,
                filterableView,
                new UserFilterOperations(),
                new UserFilterConfig(wkInfo, viewType),
                bApplyOnSelectionChanged);

            filterControlsWrapPanel.Children.Add(userFilterButtonPanel);

            otherFilterButtonPanel = null;
            if (bDisplayOtherFilter)
            {
                otherFilterButtonPanel = new Other.OtherFilterButtonPanel(
                    wkInfo,
                    repSpec,
                    filterableView);

                filterControlsWrapPanel.Children.Add(otherFilterButtonPanel);
            }

            statusFilterButtonPanel = null;
            if (bDisplayStatusFilter)
            {
                statusFilterButtonPanel = new StatusFilterButtonPanel(
                    GetString(PlasticLocalization.Name.STATUS_LABEL),
                    wkInfo,
                    filterableView);

                filterControlsWrapPanel.Children.Add(statusFilterButtonPanel);
            }

            reviewerFilterButtonPanel = null;
            if (bDisplayReviewerFilter)
            {
                // Same generic list panel and operations as the user panel, but with the reviewer
                // labels, tooltips and a ReviewerFilterConfig built from the workspace only, since
                // this panel exists for a single view type.
                reviewerFilterButtonPanel = new ListFilterButtonPanel<UserFilterModel, UserFilter>(
                    GetString(PlasticLocalization.Name.REVIEWERS_LABEL),
                    GetString(PlasticLocalization.Name.YOU_FILTER_BUTTON),
                    null,
                    GetString(PlasticLocalization.Name.FILTER_REVIEWER_BUTTON_TOOLTIP),
                    GetString(PlasticLocalization.Name.FILTER_REVIEWER_LIST_TOOLTIP),
                    repSpec,
                    filterableView,
                    new UserFilterOperations(),
                    new ReviewerFilterConfig(wkInfo),
                    bApplyOnSelectionChanged);

                filterControlsWrapPanel.Children.Add(reviewerFilterButtonPanel);
            }

            reviewersStatusFilterButtonPanel = null;
            if (bDisplayReviewersStatusFilter)
            {
                reviewersStatusFilterButtonPanel = new StatusFilterButtonPanel(
                    GetString(PlasticLocalization.Name.REVIEWING_STATUS_LABEL),
                    wkInfo,
                    filterableView);

                // Created hidden, and nothing in this class sets it visible again. It can only be
                // reached through the ReviewersStatusFilterButtonPanel property.
                reviewersStatusFilterButtonPanel.IsVisible = false;

                filterControlsWrapPanel.Children.Add(reviewersStatusFilterButtonPanel);
            }

            // Adds the "filter by" label and then the wrap panel of buttons as children of this
            // DockPanel.
            this.AddChildren(
                null,
                labelFilterBy,
                filterControlsWrapPanel);
        }

        /// <summary>
        /// Backing fields for the panels. Each one except mUserFilterButtonPanel may be null,
        /// depending on the view type given to the constructor.
        /// </summary>
        DateFilterButtonPanel mDateFilterButtonPanel;
        ListFilterButtonPanel<BranchFilterModel, BranchFilter> mBranchFilterButtonPanel;
        ListFilterButtonPanel<UserFilterModel, UserFilter> mUserFilterButtonPanel;
        Other.OtherFilterButtonPanel mOtherFilterButtonPanel;
        StatusFilterButtonPanel mStatusFilterButtonPanel;
        ListFilterButtonPanel<UserFilterModel, UserFilter> mReviewerFilterButtonPanel;
        StatusFilterButtonPanel mReviewersStatusFilterButtonPanel;

        /// <summary>
        /// The callback contract passed to every sub-panel. ApplyFilter takes no arguments, while
        /// ApplyDateFilter receives the old and new date filters and returns a bool.
        /// </summary>
        internal interface IFilterableView
        {
            void ApplyFilter();
            bool ApplyDateFilter(DateFilter oldFilter, DateFilter newFilter);
        }
    }
}
