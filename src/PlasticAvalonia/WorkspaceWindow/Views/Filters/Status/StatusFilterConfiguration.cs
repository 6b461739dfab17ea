/*
 * Adapts the StatusFilter field of the code review view filters to IStatusFilterConfiguration, so
 * the status button and popup read and write it as Value. Save persists the whole configuration
 * for the given workspace.
 */
using PlasticGui.WorkspaceWindow.Configuration;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Status
{
  public class StatusFilterConfiguration : IStatusFilterConfiguration
  {
    public StatusFilterConfiguration(WorkspaceUIConfiguration config)
    {
      mConfig = config;
    }

    public CodeReviewStatus Value
    {
      get
      {
        return mConfig.CodeReviewsViewFilters.StatusFilter;
      }
      set
      {
        mConfig.CodeReviewsViewFilters.StatusFilter = value;
      }
    }

    public void Save(WorkspaceInfo wkInfo)
    {
      mConfig.Save(wkInfo);
    }

    readonly WorkspaceUIConfiguration mConfig;
  }
}
