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
        HistoryView,
        IncomingChangesView,

        // The filter configurations read the Branch Explorer's filters under these names.
        BranchesExplorer = BranchExplorerView,
        MainView = BranchExplorerView
    }
}
