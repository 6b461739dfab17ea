/*
 * Provides the small drop-down button in a workspace's sync issues header, whose context menu can
 * open the workspace folder or copy its sync issues. The clicks are not handled here: they are
 * forwarded to the IWorkspaceSyncIssuesMenuOperations passed to the constructor. Both handlers are
 * attached through EventExceptionsCatcher with one ProtectedEventsTranslator. Dispose detaches
 * them with that same handler and translator, and the owning expander calls Dispose from its own
 * Dispose.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using PlasticGui;

using Codice.Utils;

namespace CloudDrive.TrayApp.SyncIssues
{
    internal class WorkspaceSyncIssuesActionsButton : Panel
    {
        internal WorkspaceSyncIssuesActionsButton(
            IWorkspaceSyncIssuesMenuOperations menuOperations)
        {
            mMenuOperations = menuOperations;
            BuildComponents();
        }

        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mOpenInExplorerMenuItem,
                OpenInExplorerMenuItem_Click,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                mCopySyncIssuesMenuItem,
                CopySyncIssuesMenuItem_Click,
                mEventsTranslator);
        }

        void OpenInExplorerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mMenuOperations.OpenInExplorer();
        }

        void CopySyncIssuesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mMenuOperations.CopySyncIssues();
        }

        void BuildComponents()
        {
            // The first entry's text depends on the platform: Finder on macOS, Explorer everywhere
            // else.
            mOpenInExplorerMenuItem = MenuBuilder.BuildMenuItem(
                PlatformIdentifier.IsMac() ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.OpenInFinder) :
                    PlasticLocalization.GetString(PlasticLocalization.Name.OpenInExplorer));

            mCopySyncIssuesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CopyToClipboardButton));

            EventExceptionsCatcher.SetClickEvent(
                mOpenInExplorerMenuItem,
                OpenInExplorerMenuItem_Click,
                mEventsTranslator);

            EventExceptionsCatcher.SetClickEvent(
                mCopySyncIssuesMenuItem,
                CopySyncIssuesMenuItem_Click,
                mEventsTranslator);

            // The two items keep this order in the menu, with open first and copy second.
            ContextMenu contextMenu = MenuBuilder.BuildMenu(
                mOpenInExplorerMenuItem,
                mCopySyncIssuesMenuItem);

            // The menu opens from a small flat drop-down button with a help icon, which is this
            // panel's only child.
            Children.Add(
                AppUiFramework.ControlBuilder.Buttons.CreateSmallFlatDropDownButton(
                    AppUiFramework.PlasticImages.GetImage(
                        AppUiFramework.PlasticImages.Name.WhiteHelp),
                    contextMenu));
        }

        /// <summary>
        /// Implemented by the owner of the button; WorkspaceSyncIssuesExpander passes itself.
        /// </summary>
        internal interface IWorkspaceSyncIssuesMenuOperations
        {
            void OpenInExplorer();
            void CopySyncIssues();
        }

        MenuItem mOpenInExplorerMenuItem;
        MenuItem mCopySyncIssuesMenuItem;
        readonly IWorkspaceSyncIssuesMenuOperations mMenuOperations;

        /// <summary>
        /// One instance shared by every SetClickEvent and UnsetClickEvent call, so each detach
        /// pairs with its attach.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
