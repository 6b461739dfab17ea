/*
 * Reads and stores branch filters in the workspace UI configuration for one kind of view. The view
 * type set in the constructor picks which of five per-view BranchFilter slots the current-filter
 * methods touch. The saved-filter methods all work on a single BranchFilters list.
 * SetWorkspaceUIConfiguration must run first; until then reads return null and writes do nothing.
 * Each write saves the whole configuration for the workspace at once.
 */
using PlasticGui.WorkspaceWindow.Configuration;

using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Branch
{
    public class BranchFilterConfig : IFilterConfig<BranchFilter>
    {
        void IFilterConfig<BranchFilter>.SetWorkspaceUIConfiguration(
            WorkspaceUIConfiguration config)
        {
            mConfig = config;
        }

        BranchFilter IFilterConfig<BranchFilter>.GetCurrentFilter()
        {
            // Each view type maps to its own slot. Any other view type gets null, and a missing
            // configuration also gives null through the null-conditional.
            if (mViewType == FilterableViewType.BranchesExplorer)
                return mConfig?.DisplayOptions.BranchFilter;

            if (mViewType == FilterableViewType.BranchesView)
                return mConfig?.BranchesViewFilters.BranchFilter;

            if (mViewType == FilterableViewType.ChangesetsView)
                return mConfig?.ChangesetsViewFilters.BranchFilter;

            if (mViewType == FilterableViewType.LabelsView)
                return mConfig?.LabelsViewFilters.BranchFilter;

            if (mViewType == FilterableViewType.ShelvesView)
                return mConfig?.ShelvesViewFilters.BranchFilter;

            return null;
        }

        void IFilterConfig<BranchFilter>.SetCurrentFilter(BranchFilter newFilter)
        {
            // Writes need both the configuration and the workspace, because Save is called with
            // mWkInfo.
            if (mConfig == null || mWkInfo == null)
                return;

            // For a view type outside these five, no slot changes, but the configuration is still
            // saved.
            if (mViewType == FilterableViewType.BranchesExplorer)
                mConfig.DisplayOptions.BranchFilter = newFilter;

            if (mViewType == FilterableViewType.BranchesView)
                mConfig.BranchesViewFilters.BranchFilter = newFilter;

            if (mViewType == FilterableViewType.ChangesetsView)
                mConfig.ChangesetsViewFilters.BranchFilter = newFilter;

            if (mViewType == FilterableViewType.LabelsView)
                mConfig.LabelsViewFilters.BranchFilter = newFilter;

            if (mViewType == FilterableViewType.ShelvesView)
                mConfig.ShelvesViewFilters.BranchFilter = newFilter;

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<BranchFilter>.RenameCurrentFilter(string newName)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // Renames the filter object already in the slot, in place, rather than replacing it.
            if (mViewType == FilterableViewType.BranchesExplorer)
                mConfig.DisplayOptions.BranchFilter.FilterName = newName;

            if (mViewType == FilterableViewType.BranchesView)
                mConfig.BranchesViewFilters.BranchFilter.FilterName = newName;

            if (mViewType == FilterableViewType.ChangesetsView)
                mConfig.ChangesetsViewFilters.BranchFilter.FilterName = newName;

            if (mViewType == FilterableViewType.LabelsView)
                mConfig.LabelsViewFilters.BranchFilter.FilterName = newName;

            if (mViewType == FilterableViewType.ShelvesView)
                mConfig.ShelvesViewFilters.BranchFilter.FilterName = newName;

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<BranchFilter>.SaveFilter(BranchFilter filter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // Appends to the one BranchFilters list that this class reads for every view type.
            mConfig.BranchFilters.Add(filter);
            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<BranchFilter>.RemoveSavedFilter(BranchFilter filter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            mConfig.BranchFilters.Remove(filter);
            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<BranchFilter>.RenameSavedFilter(BranchFilter filter, string newName)
        {
            if (mConfig == null || mConfig.BranchFilters == null || mWkInfo == null)
                return;

            // Only the first saved filter that Equals the argument is renamed. If none matches,
            // the unchanged configuration is saved anyway.
            foreach (BranchFilter savedFilter in mConfig.BranchFilters)
            {
                if (savedFilter.Equals(filter))
                {
                    savedFilter.FilterName = newName;
                    break;
                }
            }

            mConfig.Save(mWkInfo);
        }

        System.Collections.Generic.List<BranchFilter> IFilterConfig<BranchFilter>.GetSavedFilters()
        {
            // Null until a configuration has been set.
            return mConfig?.BranchFilters;
        }

        public BranchFilterConfig(WorkspaceInfo wkInfo, FilterableViewType viewType)
        {
            mWkInfo = wkInfo;
            mViewType = viewType;
        }

        /// <summary>
        /// Not readonly because SetWorkspaceUIConfiguration assigns it after construction.
        /// </summary>
        WorkspaceUIConfiguration mConfig;
        readonly WorkspaceInfo mWkInfo;
        readonly FilterableViewType mViewType;
    }
}
