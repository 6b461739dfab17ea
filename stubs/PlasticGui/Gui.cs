// Stand-in for the maker's PlasticGui basic types: the progress controls interface, the view
// types, the flavors, the main menu actions, opening a folder in the file manager and the
// program's version for the about data.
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

namespace PlasticGui
{
    public static class FileSystemOperation
    {
        /// <summary>
        /// Hands the folder to the desktop's file manager.
        /// </summary>
        public static void OpenInExplorer(string path)
        {
            Codice.Utils.OpenBrowser.TryOpen(path);
        }
    }

    public static class GetAboutDialogData
    {
        public static string PlasticSCMVersion()
        {
            return PlasticGui.NewVersion.RunningVersion.Get().ToString();
        }
    }
}
