/*
 * Adapts a WorkspaceUIConfiguration to IFilterConfig<UserFilter> for the reviewer filter of the
 * code reviews view. The current filter is kept in CodeReviewsViewFilters.ReviewerFilter, while
 * saved filters go to the configuration's UserFilters list, the same list UserFilterConfig uses.
 * SetWorkspaceUIConfiguration must run first; until then getters return null and every change is
 * ignored. Each change writes the whole configuration back for the workspace given to the
 * constructor.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;

using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.User
{
    public class ReviewerFilterConfig : IFilterConfig<UserFilter>
    {
        public ReviewerFilterConfig(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        void IFilterConfig<UserFilter>.SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            mConfig = config;
        }

        UserFilter IFilterConfig<UserFilter>.GetCurrentFilter()
        {
            return mConfig?.CodeReviewsViewFilters.ReviewerFilter;
        }

        void IFilterConfig<UserFilter>.SetCurrentFilter(UserFilter newFilter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            mConfig.CodeReviewsViewFilters.ReviewerFilter = newFilter;

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.RenameCurrentFilter(string newName)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // Requires a current reviewer filter, since its FilterName is written directly.
            mConfig.CodeReviewsViewFilters.ReviewerFilter.FilterName = newName;

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.SaveFilter(UserFilter filter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            mConfig.UserFilters.Add(filter);
            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.RemoveSavedFilter(UserFilter filter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // List.Remove drops only the first entry equal to the filter; the configuration is
            // saved even when nothing matched.
            mConfig.UserFilters.Remove(filter);
            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.RenameSavedFilter(UserFilter filter, string newName)
        {
            if (mConfig == null 
                || mConfig.UserFilters == null 
                || mWkInfo == null)
                return;

            // Renames the first saved filter equal to the given one and stops; with no match the
            // list is unchanged but the configuration is still saved.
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
            return mConfig?.UserFilters;
        }

        WorkspaceUIConfiguration mConfig;
        readonly WorkspaceInfo mWkInfo;
    }
}
