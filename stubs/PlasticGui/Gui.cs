// Stand-in for the maker's PlasticGui basic types: the progress controls interface, the view
// types, the flavors and the main menu actions.
namespace PlasticGui
{
    public interface IProgressControls
    {
        void ShowProgress(string message);
        void HideProgress();
        void ShowError(string message);
        void ShowNotification(string message);
        void ShowWarning(string message);
        void ShowSuccess(string message);
    }

    public enum ViewType
    {
        PendingChangesView,
        IncomingChangesView,
        BranchExplorerView,
        BranchesView,
        ChangesetsView,
        LabelsView,
        AttributesView,
        CodeReviewsView,
        DeletedView,
        WorkspaceExplorer,
        HistoryView,
        AnnotateView,
        MergeView,
        DiffView,
        ShelvesView,
        SwitchView,
        MergeFromTaskView,
        CodeReviews,
        SbomView,
        PullRequests
    }

    public enum PlasticFlavor { Plastic, Light }

    public static class PlasticFlavorExtensions
    {
        public static bool IsPlastic(this PlasticFlavor flavor)
        {
            return flavor == PlasticFlavor.Plastic;
        }
    }

    public enum MainMenuAction
    {
        Refresh,
        NewAction,
        OpenAction,
        OpenInNewWindow,
        SwitchAction,
        CheckinAction,
        CheckoutAction,
        UndoCheckoutAction,
        UpdateAction,
        HistoryAction,
        FindMergesAction,
        AddAction,
        AddRecursiveAction,
        CopyAction,
        PermissionsAction,
        MendAction,
        PreferencesGlobalAction,
        PreferencesProjectAction,
        FindInFilesAction
    }
}
