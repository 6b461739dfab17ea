/*
 * Lists sync issues grouped by workspace in a modal dialog, one expandable section per workspace,
 * or shows an empty-state message when there are none. ShowAsync is the entry point: it builds the
 * dialog, awaits it, and disposes it once it closes. Disposing in turn disposes every workspace
 * section and detaches the Close button handler. The sections are created while the scrollable
 * content is built, and are passed back through out parameters so the dialog keeps them for
 * disposal.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Common;

using PlasticGui;

using static CloudDrive.SyncStatus;

namespace CloudDrive.TrayApp.SyncIssues
{
    class SyncIssuesDialog : PlasticDialog, IDisposable
    {
        /// <summary>
        /// The section list stays null when the dialog was built for an empty workspace list,
        /// because only the non-empty branch assigns it.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (mWorkspaceSyncIssuesExpanders != null)
            {
                foreach (
                    WorkspaceSyncIssuesExpander workspaceSyncIssuesExpander in
                    mWorkspaceSyncIssuesExpanders)
                {
                    workspaceSyncIssuesExpander.Dispose();
                }
            }

            EventExceptionsCatcher.UnsetClickEvent(
                mCloseButton, CloseButton_Click, mEventsTranslator);
        }

        void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The content depends on the count: zero workspaces gives the empty-state panel; otherwise
        /// a scroll viewer holds one section per workspace, in list order.
        /// </summary>
        void BuildComponents(
            List<KeyValuePair<WorkspaceInfo, WorkspaceSyncIssues>> syncIssuesByWorkspace,
            bool hasMultipleOrganizations)
        {
            // The constructor already set Title; this sets the title again only when there are
            // issues to list.
            if (syncIssuesByWorkspace.Count > 0)
                SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.SyncViewTitle));

            Avalonia.Controls.Control content;

            if (syncIssuesByWorkspace.Count == 0)
            {
                content = CreateEmptyStatePanel();
            }
            else
            {
                content = CreateSyncIssuesScrollViewer(
                    syncIssuesByWorkspace, hasMultipleOrganizations,
                    out mWorkspaceSyncIssuesExpanders);
            }

            AddComponents(content);

            mCloseButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CloseButton));

            // IsCancel makes the Escape key press this button, so closing from the keyboard goes
            // through the same handler.
            mCloseButton.IsCancel = true;

            EventExceptionsCatcher.SetClickEvent(mCloseButton, CloseButton_Click, mEventsTranslator);

            AddButtons(null, mCloseButton);
        }

        /// <summary>
        /// Declared async void so callers can start it without awaiting. Exceptions from an async
        /// void method cannot reach the caller, so any failure while building, showing or disposing
        /// the dialog is caught here and passed to GUIExceptionHandler. The using block disposes
        /// the dialog only after ShowDialog completes, that is, once the dialog has closed.
        /// </summary>
        internal static async void ShowAsync(
            Window window,
            List<KeyValuePair<WorkspaceInfo, WorkspaceSyncIssues>> syncIssuesByWorkspace,
            bool hasMultipleOrganizations)
        {
            try
            {
                using (var dialog = new SyncIssuesDialog(
                           window, syncIssuesByWorkspace, hasMultipleOrganizations))
                {
                    await dialog.ShowDialog<DialogResult>(window);
                }
            }
            catch (Exception ex)
            {
                GUIExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Builds a centered column: the empty-state image at IMAGE_SIZE by IMAGE_SIZE, a message
        /// and a centered description, separated by 20-pixel gaps.
        /// </summary>
        static Avalonia.Controls.Panel CreateEmptyStatePanel()
        {
            var emptyStatePanel = new StackPanel();
            emptyStatePanel.Orientation = Orientation.Vertical;

            Image emptyStateImage = Images.CreateImage(
                PlasticImages.GetImage(
                    PlasticImages.Name.IcoEmptyStateSyncIssues,
                    ThemeBrushes.Name.EmptyStateImageForeground),
                IMAGE_SIZE, IMAGE_SIZE);

            emptyStateImage.Margin = new Avalonia.Thickness(0, 20, 0, 0);

            TextBlock emptyStateMessage = TextBlocks.CreateEmptyStateMessage(
                PlasticLocalization.GetString(PlasticLocalization.Name.SyncViewEmptyMessage));

            emptyStateMessage.Margin = new Avalonia.Thickness(0, 20, 0, 10);

            TextBlock emptyStateDescription = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.SyncViewEmptyDescription));
            emptyStateDescription.TextAlignment = TextAlignment.Center;

            emptyStatePanel.Children.Add(emptyStateImage);
            emptyStatePanel.Children.Add(emptyStateMessage);
            emptyStatePanel.Children.Add(emptyStateDescription);

            return Panels.CreateCenteredContentPanel(emptyStatePanel);
        }

        /// <summary>
        /// The vertical scroll bar appears only when the sections overflow, and the background
        /// matches the dialog panel.
        /// </summary>
        static Avalonia.Controls.ScrollViewer CreateSyncIssuesScrollViewer(
            List<KeyValuePair<WorkspaceInfo, WorkspaceSyncIssues>> syncIssuesByworkspace,
            bool hasMultipleOrganizations,
            out List<WorkspaceSyncIssuesExpander> workspaceSyncIssuesExpanders)
        {
            ScrollViewer result = new ScrollViewer();
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.DialogPanelBackground);
            result.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
            result.Content = CreateSyncIssuesPanel(
                syncIssuesByworkspace,
                hasMultipleOrganizations,
                out workspaceSyncIssuesExpanders);

            return result;
        }

        /// <summary>
        /// The list's capacity is preset to the workspace count. Each workspace's client path and
        /// issues go into a new expander, which is added to both the panel and the out list, so the
        /// same instances are disposed later.
        /// </summary>
        static Avalonia.Controls.Panel CreateSyncIssuesPanel(
            List<KeyValuePair<WorkspaceInfo, WorkspaceSyncIssues>> syncIssuesByworkspace,
            bool hasMultipleOrganizations,
            out List<WorkspaceSyncIssuesExpander> workspaceSyncIssuesExpanders)
        {
            workspaceSyncIssuesExpanders = new List<WorkspaceSyncIssuesExpander>(
                syncIssuesByworkspace.Count);

            var result = new StackPanel();

            foreach (KeyValuePair<WorkspaceInfo, WorkspaceSyncIssues> kpWkSyncIssues in syncIssuesByworkspace)
            {
                var syncIssuesExpander = new WorkspaceSyncIssuesExpander(
                    kpWkSyncIssues.Key.ClientPath,
                    kpWkSyncIssues.Value,
                    hasMultipleOrganizations);

                workspaceSyncIssuesExpanders.Add(syncIssuesExpander);

                result.Children.Add(syncIssuesExpander);
            }

            return result;
        }

        Button mCloseButton;
        List<WorkspaceSyncIssuesExpander> mWorkspaceSyncIssuesExpanders;

        const double IMAGE_SIZE = 65;
        const int DIALOG_WIDTH = 680;
        const int DIALOG_HEIGHT = 560;

        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        /// <summary>
        /// Gives the dialog a fixed 680 by 560 size; SizeToContent.Manual keeps the window from
        /// resizing to fit its content. The constructor is private, so instances are created only
        /// through ShowAsync.
        /// </summary>
        SyncIssuesDialog(
            Window parent,
            List<KeyValuePair<WorkspaceInfo, WorkspaceSyncIssues>> syncIssuesByWorkspace,
            bool hasMultipleOrganizations)
            : base(parent)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.SyncViewTitle);

            Width = DIALOG_WIDTH;
            Height = DIALOG_HEIGHT;
            SizeToContent = SizeToContent.Manual;
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.DialogPanelBackground);

            BuildComponents(syncIssuesByWorkspace, hasMultipleOrganizations);
        }
    }
}
