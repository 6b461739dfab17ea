namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    /// <summary>
    /// Lists the views that support filters, and is used to choose which filter configuration
    /// applies.
    /// </summary>
    public enum FilterableViewType
    {
        BranchExplorerView,
        BranchesView,
        ChangesetsView,
        LabelsView,
        AttributesView,
        CodeReviewsView,
        ShelvesView,
        HistoryView
    }
}
