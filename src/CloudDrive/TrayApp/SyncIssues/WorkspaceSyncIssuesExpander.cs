/*
 * Builds the expandable section for one workspace in the sync issues view. The header shows the
 * workspace name, a summary of last update time and issue count, and the actions drop-down. The
 * body shows either a monitor error or the download and upload issue lists. The expander
 * implements the drop-down's menu operations itself. It opens the workspace folder or copies a
 * text report, which BuildSyncIssuesReport builds from the path, issues and organization flag
 * stored at construction. Everything is built once in the constructor, and Dispose detaches the
 * actions button's menu handlers.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

using Codice.CM.Common;

using PlasticGui;

using static CloudDrive.SyncStatus;
using Avalonia;

namespace CloudDrive.TrayApp.SyncIssues
{
    internal class WorkspaceSyncIssuesExpander : Expander, WorkspaceSyncIssuesActionsButton.IWorkspaceSyncIssuesMenuOperations
    {
        internal WorkspaceSyncIssuesExpander(
            string wkPath,
            WorkspaceSyncIssues workspaceSyncIssues,
            bool hasMultipleOrganizations)
        {
            // Stored in fields because the menu operations use them again long after construction.
            mWkPath = wkPath;
            mWorkspaceSyncIssues = workspaceSyncIssues;
            mHasMultipleOrganizations = hasMultipleOrganizations;

            BuildComponents(
                mWkPath,
                mWorkspaceSyncIssues,
                mHasMultipleOrganizations);

            // The section starts out expanded.
            IsExpanded = true;
        }

        /// <summary>
        /// Styled as an Expander, so the theme gives it the expander's header and body.
        /// </summary>
        protected override System.Type StyleKeyOverride { get { return typeof(Expander); } }

        /// <summary>
        /// Forwards to the actions button to detach its menu click handlers. mActionsButton is only
        /// set while the header is built, so this needs construction to have finished.
        /// </summary>
        internal void Dispose()
        {
            mActionsButton.Dispose();
        }

        void WorkspaceSyncIssuesActionsButton.IWorkspaceSyncIssuesMenuOperations.OpenInExplorer()
        {
            FileSystemOperation.OpenInExplorer(mWkPath);
        }

        void WorkspaceSyncIssuesActionsButton.IWorkspaceSyncIssuesMenuOperations.CopySyncIssues()
        {
            // The clipboard is reached through the top-level window hosting this control. While
            // the expander is not attached to one, there is no clipboard and the copy is skipped
            // without any message.
            Avalonia.Input.Platform.IClipboard clipboard = TopLevel.GetTopLevel(this)?.Clipboard;

            if (clipboard == null)
            {
                return;
            }

            // The report is built only when a clipboard exists to receive it, and it uses the same
            // inputs as the header so the two agree.
            string report = BuildSyncIssuesReport.BuildReport(
                mWkPath, mWorkspaceSyncIssues, mHasMultipleOrganizations);
            clipboard.SetTextAsync(report);
        }

        void BuildComponents(
            string wkPath,
            WorkspaceSyncIssues workspaceSyncIssues,
            bool hasMultipleOrganizations)
        {
            BorderThickness = new Thickness(1);
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            Margin = new Thickness(0, 0, 0, 10);

            // Passes itself as the menu operations. Building the header also creates
            // mActionsButton as a side effect, which Dispose depends on.
            Header = CreateWorkspaceExpanderHeader(
                wkPath,
                workspaceSyncIssues,
                hasMultipleOrganizations,
                this);

            Content = CreateWorkspaceExpanderContent(
                wkPath,
                workspaceSyncIssues);
        }

        Panel CreateWorkspaceExpanderHeader(
            string wkPath,
            WorkspaceSyncIssues workspaceSyncIssues,
            bool hasMultipleOrganizations,
            WorkspaceSyncIssuesActionsButton.IWorkspaceSyncIssuesMenuOperations menuOperations)
        {
            DockPanel result = new DockPanel();

            TextBlock nameTextBlock = TextBlocks.CreateBoldTextBlock(
                BuildSyncIssuesReport.GetWorkspaceHeaderName(
                    wkPath, hasMultipleOrganizations));
            nameTextBlock.VerticalAlignment = VerticalAlignment.Center;

            // Created here rather than in the constructor, so it exists only once the header has
            // been built.
            mActionsButton = new WorkspaceSyncIssuesActionsButton(menuOperations);

            // The last update time and the issue count are read once, so the summary shows the
            // state at construction.
            TextBlock detailsTextBlock = TextBlocks.CreateTextBlock(
                BuildSyncIssuesReport.GetWorkspaceSyncDetails(
                    workspaceSyncIssues.LastUpdateTimeUtc,
                    workspaceSyncIssues.GetIssuesCount()));
            detailsTextBlock.VerticalAlignment = VerticalAlignment.Center;
            detailsTextBlock.HorizontalAlignment = HorizontalAlignment.Right;
            detailsTextBlock.FontSize = ThemeFontSizes.GetFontSize(
                ThemeFontSizes.Name.NotificationDetails);
            detailsTextBlock.Margin = new Thickness(5, 0);

            result.AddChildren(
                null,
                nameTextBlock,
                detailsTextBlock,
                mActionsButton,
                null,
                DockPanelChildrenOrder.LastAddedToCenter);

            return result;
        }

        static Control CreateWorkspaceExpanderContent(
            string wkPath,
            WorkspaceSyncIssues workspaceSyncIssues)
        {
            // A monitor issue takes precedence: when present, only its error text is shown and the
            // download and upload lists are not built at all. The body has no top border, leaving
            // its frame open toward the header above.
            return new Border
            {
                BorderThickness = new Thickness(1, 0, 1, 1),
                BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.BorderUnfocused),
                Padding = new Thickness(10, 5),
                Child = !workspaceSyncIssues.HasMonitorIssue() ?
                    CreateSyncIssuesPanel(wkPath, workspaceSyncIssues) :
                    CreateMonitorIssueTextBlock(workspaceSyncIssues.MonitorIssue),
            };
        }

        static TextBlock CreateMonitorIssueTextBlock(ErrorMessage monitorIssue)
        {
            // Multiline, so a long monitor error wraps instead of being cut off.
            TextBlock result = TextBlocks.CreateMultilineTextBlock(monitorIssue.Error);
            result.VerticalAlignment = VerticalAlignment.Stretch;
            return result;
        }

        static Panel CreateSyncIssuesPanel(
            string wkPath,
            WorkspaceSyncIssues workspaceSyncIssues)
        {
            StackPanel stackPanel = new StackPanel { Orientation = Orientation.Vertical };

            // Each section is added only when its list has issues, download before upload. With
            // neither, the body is an empty panel.
            if (workspaceSyncIssues.HasDownloadIssues())
            {
                stackPanel.Children.Add(
                    CreateOperationIssuesPanel(
                        wkPath,
                        PlasticLocalization.GetString(PlasticLocalization.Name.DownloadSyncProblems),
                        workspaceSyncIssues.DownloadIssues));
            }

            if (workspaceSyncIssues.HasUploadIssues())
            {
                stackPanel.Children.Add(
                    CreateOperationIssuesPanel(
                        wkPath,
                        PlasticLocalization.GetString(PlasticLocalization.Name.UploadSyncProblems),
                        workspaceSyncIssues.UploadIssues));
            }

            return stackPanel;
        }

        static Panel CreateOperationIssuesPanel(
            string wkPath,
            string operationText,
            List<ErrorMessage> syncIssues)
        {
            StackPanel stackPanel = new StackPanel { Orientation = Orientation.Vertical };

            // The virtualizing items panel creates row controls only for visible issues, which
            // keeps long lists cheap to show.
            ItemsControl itemsControl = new ItemsControl
            {
                ItemsPanel = new FuncTemplate<Panel>(() => new VirtualizingStackPanel()),
            };

            // Each row is a SyncIssuePanel built from the workspace path and one ErrorMessage.
            itemsControl.DataTemplates.Add(
                new FuncDataTemplate<ErrorMessage>(
                    (syncIssue, __) => new SyncIssuePanel(wkPath, syncIssue),
                    supportsRecycling: true));

            itemsControl.ItemsSource = syncIssues;

            // The section header comes first, showing the list's Count as read now, and the rows
            // follow below it.
            stackPanel.Children.Add(
                CreateOperationIssuesHeaderPanel(operationText, syncIssues.Count));
            stackPanel.Children.Add(itemsControl);

            return stackPanel;
        }

        static Panel CreateOperationIssuesHeaderPanel(string operationText, int numIssues)
        {
            DockPanel result = new DockPanel();
            result.Margin = new Thickness(0, 5, 19, 5);

            TextBlock operationNameTextBlock = TextBlocks.CreateTextBlock(operationText);
            operationNameTextBlock.VerticalAlignment = VerticalAlignment.Center;
            operationNameTextBlock.FontWeight = FontWeight.SemiBold;

            // The count is formatted by BuildSyncIssuesReport, the same helper the copied report
            // uses.
            TextBlock detailsTextBlock = TextBlocks.CreateTextBlock(
                BuildSyncIssuesReport.GetSyncIssuesDetails(numIssues));
            detailsTextBlock.VerticalAlignment = VerticalAlignment.Center;
            detailsTextBlock.FontSize = ThemeFontSizes.GetFontSize(
                ThemeFontSizes.Name.NotificationDetails);

            result.AddChildren(
                null,
                operationNameTextBlock,
                null,
                detailsTextBlock,
                null,
                DockPanelChildrenOrder.LastAddedToCenter);

            return result;
        }

        /// <summary>
        /// Set during header construction and used only by Dispose.
        /// </summary>
        WorkspaceSyncIssuesActionsButton mActionsButton;

        readonly string mWkPath;
        readonly WorkspaceSyncIssues mWorkspaceSyncIssues;
        readonly bool mHasMultipleOrganizations;
    }
}
