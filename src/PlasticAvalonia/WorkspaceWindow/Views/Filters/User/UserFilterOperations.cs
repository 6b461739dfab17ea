/*
 * Supplies the user-specific parts of a ListFilterPopup over UserFilterModel items. These are a
 * fixed string for each popup action, exposed through the Feature properties, and the way a set of
 * selected models becomes a UserFilter. Every member is an explicit interface implementation, so
 * each one can be reached only through IListFilterOperations.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands.LayoutFilters;

using PlasticGui;

using PlasticAvalonia.WorkspaceWindow.Views.Filters.List;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.User
{
  public class UserFilterOperations : ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations
  {
    string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.ApplyButtonFeature
    {
      get { return "user filter apply button click"; }
    }

    string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.SaveCurrentFilterFeature
    {
      get { return "user filter save current filter click"; }
    }

    string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.ResetButtonFeature
    {
      get { return "user filter reset button click"; }
    }

    string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.FilterByCurrentModelButtonFeature
    {
      get { return "user filter by me button click"; }
    }

    string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.FilterByEmptyModelButtonFeature
    {
      get { return "reviewer filter by unassigned button click"; }
    }

    string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.ApplySavedFilterButtonFeature
    {
      get { return "user filter apply saved filter button click"; }
    }

    string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.RenameSavedFilterButtonFeature
    {
      get { return "user filter rename saved filter button click"; }
    }

    string ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.DeleteSavedFilterButtonFeature
    {
      get { return "user filter delete saved filter button click"; }
    }

    /// <summary>
    /// models is enumerated twice, once for users and once for full names. The two lists line up
    /// index by index as long as the sequence yields the same items in the same order. For example,
    /// models A and B give [A's user, B's user] and [A's name, B's name]. An empty sequence gives
    /// two empty lists.
    /// </summary>
    UserFilter ListFilterPopup<UserFilterModel, UserFilter>.IListFilterOperations.CreateFilter(
      IEnumerable<UserFilterModel> models,
      string filterName)
    {
      List<Codice.CM.Common.SEID> listUsers = new List<Codice.CM.Common.SEID>(
        models.Select(u => u.ResolvedUser.User));

      List<string> listFullNames = new List<string>(
        models.Select(u => u.FullName));

      return new UserFilter(listUsers, listFullNames, filterName);
    }
  }
}
