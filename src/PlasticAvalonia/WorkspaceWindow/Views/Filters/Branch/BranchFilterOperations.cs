/*
 * Supplies the branch-specific parts of the list filter popup. It gives a fixed feature string for
 * each popup action and a factory that turns the chosen branch models into a named BranchFilter.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands.LayoutFilters;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Branch
{
    public class BranchFilterOperations : 
        List.ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations
    {
        /// <summary>
        /// Each of these properties returns a constant label for one popup action, read through the
        /// interface.
        /// </summary>
        string List.ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.ApplyButtonFeature => 
            "branch filter apply button click";

        string List.ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.
            SaveCurrentFilterFeature => "branch filter save current filter click";

        string List.ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.
            ResetButtonFeature => "branch filter reset button click";

        string List.ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.
            FilterByCurrentModelButtonFeature => "branch filter by working branch button click";

        string List.ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.
            FilterByEmptyModelButtonFeature => string.Empty;

        string List.ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.
            ApplySavedFilterButtonFeature => "branch filter apply saved filter button click";

        string List.ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.
            RenameSavedFilterButtonFeature => "branch filter rename saved filter button click";

        string List.ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.
            DeleteSavedFilterButtonFeature => "branch filter delete saved filter button click";

        BranchFilter List.ListFilterPopup<BranchFilterModel, BranchFilter>.IListFilterOperations.
            CreateFilter(IEnumerable<BranchFilterModel> models, string filterName)
        {
            // Projects the models into two index-aligned lists, so guids[i] and names[i] describe
            // the same branch. For example, models A and B give guids [A.Guid, B.Guid] and names
            // [A.FullName, B.FullName]. An empty sequence gives a filter with two empty lists. The
            // models are enumerated once for each list.
            List<System.Guid> guids = new List<System.Guid>(
                models.Select(branch => branch.Guid));
            List<string> names = new List<string>(models.Select(branch => branch.FullName));

            return new BranchFilter(guids, names, filterName);
        }
    }
}
