/*
 * Declares generic storage and editing for one view's filters of any IFilter type. An
 * implementation receives the workspace UI configuration, gets, sets and renames the current
 * filter, and saves, removes, renames and lists saved filters.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.LayoutFilters;

using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    public interface IFilterConfig<TFilter> where TFilter : IFilter
    {
        void SetWorkspaceUIConfiguration(
            WorkspaceUIConfiguration config);

        TFilter GetCurrentFilter();

        void SetCurrentFilter(TFilter newFilter);
        void RenameCurrentFilter(string newName);

        void SaveFilter(TFilter filter);
        void RemoveSavedFilter(TFilter filter);

        void RenameSavedFilter(TFilter filter, string newName);

        List<TFilter> GetSavedFilters();
    }
}
