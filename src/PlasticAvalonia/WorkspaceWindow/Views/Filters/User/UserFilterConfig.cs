/*
 * Adapts a WorkspaceUIConfiguration to IFilterConfig<UserFilter> for the user filter of one view,
 * chosen by the FilterableViewType given at construction. The current filter is kept in a section
 * for that view, such as ChangesetsViewFilters.UserFilter for the changesets view or
 * DisplayOptions.UserFilter for incoming changes. Saved filters go to the configuration's
 * UserFilters list, whatever the view. SetWorkspaceUIConfiguration must run before use; with no
 * configuration, getters return null and changes are ignored, and each change saves the whole
 * configuration for the workspace.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;

using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.User
{
    public class UserFilterConfig : IFilterConfig<UserFilter>
    {
        public UserFilterConfig(WorkspaceInfo wkInfo, FilterableViewType viewType)
        {
            mWkInfo = wkInfo;
            mViewType = viewType;
        }

        void IFilterConfig<UserFilter>.SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            mConfig = config;
        }

        /// <summary>
        /// Seven view types are mapped; any other type returns null, the same as having no
        /// configuration yet.
        /// </summary>
        UserFilter IFilterConfig<UserFilter>.GetCurrentFilter()
        {
            if (mViewType == FilterableViewType.IncomingChangesView)
                return mConfig?.DisplayOptions.UserFilter;
            if (mViewType == FilterableViewType.BranchesView)
                return mConfig?.BranchesViewFilters.UserFilter;
            if (mViewType == FilterableViewType.ChangesetsView)
                return mConfig?.ChangesetsViewFilters.UserFilter;
            if (mViewType == FilterableViewType.LabelsView)
                return mConfig?.LabelsViewFilters.UserFilter;
            if (mViewType == FilterableViewType.AttributesView)
                return mConfig?.AttributesViewFilters.UserFilter;
            if (mViewType == FilterableViewType.CodeReviewsView)
                return mConfig?.CodeReviewsViewFilters.UserFilter;
            if (mViewType == FilterableViewType.ShelvesView)
                return mConfig?.ShelvesViewFilters.UserFilter;
            return null;
        }

        /// <summary>
        /// Each view type is tested on its own, and for a type with no branch nothing is assigned,
        /// but the configuration is still saved.
        /// </summary>
        void IFilterConfig<UserFilter>.SetCurrentFilter(UserFilter newFilter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            if (mViewType == FilterableViewType.IncomingChangesView)
                mConfig.DisplayOptions.UserFilter = newFilter;
            if (mViewType == FilterableViewType.BranchesView)
                mConfig.BranchesViewFilters.UserFilter = newFilter;
            if (mViewType == FilterableViewType.ChangesetsView)
                mConfig.ChangesetsViewFilters.UserFilter = newFilter;
            if (mViewType == FilterableViewType.LabelsView)
                mConfig.LabelsViewFilters.UserFilter = newFilter;
            if (mViewType == FilterableViewType.AttributesView)
                mConfig.AttributesViewFilters.UserFilter = newFilter;
            if (mViewType == FilterableViewType.CodeReviewsView)
                mConfig.CodeReviewsViewFilters.UserFilter = newFilter;
            if (mViewType == FilterableViewType.ShelvesView)
                mConfig.ShelvesViewFilters.UserFilter = newFilter;

            mConfig.Save(mWkInfo);
        }

        /// <summary>
        /// Requires the view's current filter to be set, since its FilterName is written directly;
        /// an unmapped view type renames nothing but still saves.
        /// </summary>
        void IFilterConfig<UserFilter>.RenameCurrentFilter(string newName)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            if (mViewType == FilterableViewType.IncomingChangesView)
                mConfig.DisplayOptions.UserFilter.FilterName = newName;
            if (mViewType == FilterableViewType.BranchesView)
                mConfig.BranchesViewFilters.UserFilter.FilterName = newName;
            if (mViewType == FilterableViewType.ChangesetsView)
                mConfig.ChangesetsViewFilters.UserFilter.FilterName = newName;
            if (mViewType == FilterableViewType.LabelsView)
                mConfig.LabelsViewFilters.UserFilter.FilterName = newName;
            if (mViewType == FilterableViewType.AttributesView)
                mConfig.AttributesViewFilters.UserFilter.FilterName = newName;
            if (mViewType == FilterableViewType.CodeReviewsView)
                mConfig.CodeReviewsViewFilters.UserFilter.FilterName = newName;
            if (mViewType == FilterableViewType.ShelvesView)
                mConfig.ShelvesViewFilters.UserFilter.FilterName = newName;

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.SaveFilter(UserFilter filter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // Saved filters are not tied to a view: every instance adds to the same UserFilters
            // list of the configuration, whatever its view type.
            mConfig.UserFilters.Add(filter);
            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.RemoveSavedFilter(UserFilter filter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // Removes only the first entry equal to the filter, and saves even when none matched.
            mConfig.UserFilters.Remove(filter);
            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.RenameSavedFilter(UserFilter filter, string newName)
        {
            if (mConfig == null 
                || mConfig.UserFilters == null 
                || mWkInfo == null)
                return;

            // Uses Equals to find the first matching saved filter and renames it in place; with no
            // match the list is untouched but the configuration is still saved.
            foreach (UserFilter savedFilter in mConfig.UserFilters)
            {
                if (savedFilter.Equals(filter))
                {
                    savedFilter.FilterName = newName;
                    break;
                }
            }

            mConfig.Save(mWkInfo);
        }

        List<UserFilter> IFilterConfig<UserFilter>.GetSavedFilters()
        {
            // Returns null until SetWorkspaceUIConfiguration has been given a configuration.
            return mConfig?.UserFilters;
        }

        WorkspaceUIConfiguration mConfig;
        readonly WorkspaceInfo mWkInfo;
        readonly FilterableViewType mViewType;
    }
}
