/*
 * Declares a code review status filter value that can be read, set and saved per workspace.
 */
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Status
{
    public interface IStatusFilterConfiguration
    {
        CodeReviewStatus Value { get; set; }

        void Save(WorkspaceInfo wkInfo);
    }
}
