/*
 * Adapts the ReviewersStatusFilter field of the code review view filters to
 * IStatusFilterConfiguration. Setting Value changes only the in-memory configuration until Save
 * writes the whole configuration for the given workspace.
 */
using PlasticGui.WorkspaceWindow.Configuration;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Status
{
  public class ReviewersStatusFilterConfiguration : IStatusFilterConfiguration
  {
    public ReviewersStatusFilterConfiguration(WorkspaceUIConfiguration config)
    {
      mConfig = config;
    }

    public CodeReviewStatus Value
    {
      get
      {
        return mConfig.CodeReviewsViewFilters.ReviewersStatusFilter;
      }
      set
      {
        mConfig.CodeReviewsViewFilters.ReviewersStatusFilter = value;
      }
    }

    public void Save(WorkspaceInfo wkInfo)
    {
      mConfig.Save(wkInfo);
    }

    readonly WorkspaceUIConfiguration mConfig;
  }
}
