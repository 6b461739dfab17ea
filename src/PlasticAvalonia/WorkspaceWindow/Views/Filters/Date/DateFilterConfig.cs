/*
 * Stores and persists date filters inside a WorkspaceUIConfiguration on behalf of one kind of
 * filterable view. The view type given at construction selects which section holds the current
 * filter: display options for the main view, or the matching per-view filter set for branches,
 * changesets, labels, attributes, code reviews and shelves. Saved filters live in a single
 * DateFilters list that does not depend on the view type. The configuration arrives later through
 * SetWorkspaceUIConfiguration. Until then reads return null and every write is skipped; once it is
 * set, each write is followed by Save with the workspace info.
 */
using System.Collections.Generic;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Date
{
    /// <summary>
    /// The interface is implemented explicitly, so its members are callable only through an
    /// IFilterConfig reference; only the constructor is public.
    /// </summary>
    public class DateFilterConfig : IFilterConfig<Codice.Client.BaseCommands.LayoutFilters.DateFilter>
    {
        void IFilterConfig<Codice.Client.BaseCommands.LayoutFilters.DateFilter>.SetWorkspaceUIConfiguration(
            WorkspaceUIConfiguration config)
        {
            // Replacing the configuration redirects all later reads and writes; nothing is saved
            // here.
            mConfig = config;
        }

        Codice.Client.BaseCommands.LayoutFilters.DateFilter IFilterConfig<Codice.Client.BaseCommands.LayoutFilters.DateFilter>.GetCurrentFilter()
        {
            // The null-conditional makes the result null before a configuration is set; a view
            // type outside the listed ones also yields null.
            if (mViewType == FilterableViewType.MainView)
            {
                return mConfig?.DisplayOptions.DateFilter;
            }

            if (mViewType == FilterableViewType.BranchesView)
            {
                return mConfig?.BranchesViewFilters.DateFilter;
            }

            if (mViewType == FilterableViewType.ChangesetsView)
            {
                return mConfig?.ChangesetsViewFilters.DateFilter;
            }

            if (mViewType == FilterableViewType.LabelsView)
            {
                return mConfig?.LabelsViewFilters.DateFilter;
            }

            if (mViewType == FilterableViewType.AttributesView)
            {
                return mConfig?.AttributesViewFilters.DateFilter;
            }

            if (mViewType == FilterableViewType.CodeReviewsView)
            {
                return mConfig?.CodeReviewsViewFilters.DateFilter;
            }

            if (mViewType == FilterableViewType.ShelvesView)
            {
                return mConfig?.ShelvesViewFilters.DateFilter;
            }

            return null;
        }

        void IFilterConfig<Codice.Client.BaseCommands.LayoutFilters.DateFilter>.SetCurrentFilter(
            Codice.Client.BaseCommands.LayoutFilters.DateFilter newFilter)
        {
            // Without a configuration or workspace info the call does nothing, so the filter is
            // neither stored nor saved.
            if (mConfig == null || mWkInfo == null)
            {
                return;
            }

            // These are separate ifs, but each compares against a different view type, so at most
            // one assignment runs; Save still runs when none of them matches.
            if (mViewType == FilterableViewType.MainView)
            {
                mConfig.DisplayOptions.DateFilter = newFilter;
            }

            if (mViewType == FilterableViewType.BranchesView)
            {
                mConfig.BranchesViewFilters.DateFilter = newFilter;
            }

            if (mViewType == FilterableViewType.ChangesetsView)
            {
                mConfig.ChangesetsViewFilters.DateFilter = newFilter;
            }

            if (mViewType == FilterableViewType.LabelsView)
            {
                mConfig.LabelsViewFilters.DateFilter = newFilter;
            }

            if (mViewType == FilterableViewType.AttributesView)
            {
                mConfig.AttributesViewFilters.DateFilter = newFilter;
            }

            if (mViewType == FilterableViewType.CodeReviewsView)
            {
                mConfig.CodeReviewsViewFilters.DateFilter = newFilter;
            }

            if (mViewType == FilterableViewType.ShelvesView)
            {
                mConfig.ShelvesViewFilters.DateFilter = newFilter;
            }

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<Codice.Client.BaseCommands.LayoutFilters.DateFilter>.RenameCurrentFilter(
            string newName)
        {
            if (mConfig == null || mWkInfo == null)
            {
                return;
            }

            if (mViewType == FilterableViewType.MainView)
            {
                // Renames the filter object already stored for the view in place rather than
                // replacing it.
                mConfig.DisplayOptions.DateFilter.FilterName = newName;
            }

            if (mViewType == FilterableViewType.BranchesView)
            {
                mConfig.BranchesViewFilters.DateFilter.FilterName = newName;
            }

            if (mViewType == FilterableViewType.ChangesetsView)
            {
                mConfig.ChangesetsViewFilters.DateFilter.FilterName = newName;
            }

            if (mViewType == FilterableViewType.LabelsView)
            {
                mConfig.LabelsViewFilters.DateFilter.FilterName = newName;
            }

            if (mViewType == FilterableViewType.AttributesView)
            {
                mConfig.AttributesViewFilters.DateFilter.FilterName = newName;
            }

            if (mViewType == FilterableViewType.CodeReviewsView)
            {
                mConfig.CodeReviewsViewFilters.DateFilter.FilterName = newName;
            }

            if (mViewType == FilterableViewType.ShelvesView)
            {
                mConfig.ShelvesViewFilters.DateFilter.FilterName = newName;
            }

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<Codice.Client.BaseCommands.LayoutFilters.DateFilter>.SaveFilter(
            Codice.Client.BaseCommands.LayoutFilters.DateFilter filter)
        {
            if (mConfig == null || mWkInfo == null)
            {
                return;
            }

            // The filter is appended as given, even if an equal one is already in the list.
            mConfig.DateFilters.Add(filter);

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<Codice.Client.BaseCommands.LayoutFilters.DateFilter>.RemoveSavedFilter(
            Codice.Client.BaseCommands.LayoutFilters.DateFilter filter)
        {
            if (mConfig == null || mWkInfo == null)
            {
                return;
            }

            // Removes the first entry equal to the filter; if none matches, the list is unchanged
            // but the configuration is still saved.
            mConfig.DateFilters.Remove(filter);

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<Codice.Client.BaseCommands.LayoutFilters.DateFilter>.RenameSavedFilter(
            Codice.Client.BaseCommands.LayoutFilters.DateFilter filter,
            string newName)
        {
            // Unlike the other writers, this one also checks that the saved list exists before
            // looping over it.
            if (mConfig == null || mConfig.DateFilters == null || mWkInfo == null)
            {
                return;
            }

            foreach (var savedFilter in mConfig.DateFilters)
            {
                // Only the first saved filter equal to the argument is renamed, because the loop
                // stops there; Save runs whether or not a match was found.
                if (savedFilter.Equals(filter))
                {
                    savedFilter.FilterName = newName;
                    break;
                }
            }

            mConfig.Save(mWkInfo);
        }

        List<Codice.Client.BaseCommands.LayoutFilters.DateFilter> IFilterConfig<Codice.Client.BaseCommands.LayoutFilters.DateFilter>.GetSavedFilters()
        {
            // Null before a configuration is set.
            return mConfig?.DateFilters;
        }

        /// <summary>
        /// Only the workspace info and view type are fixed here; the configuration must be supplied
        /// through SetWorkspaceUIConfiguration before anything is stored.
        /// </summary>
        public DateFilterConfig(WorkspaceInfo wkInfo, FilterableViewType viewType)
        {
            mWkInfo = wkInfo;
            mViewType = viewType;
        }

        WorkspaceUIConfiguration mConfig;
        readonly WorkspaceInfo mWkInfo;
        readonly FilterableViewType mViewType;
    }
}
