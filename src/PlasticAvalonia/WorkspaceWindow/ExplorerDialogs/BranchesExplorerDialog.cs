/*
 * Shows a modal branch picker. The constructor builds a branch table, a filter box, a refresh
 * button and OK/Cancel buttons, then hands the table to a FillBranchesView that runs the query and
 * fills the table in list mode. Callers use AskForBranchAsync for one branch or
 * AskForBranchesInWorkspace for several. Both show the dialog and, on OK, map the selected tree
 * nodes back to their BranchInfo values. OK stays disabled until a row is selected, and that also
 * gates closing by double-tap. Handlers are attached through one ProtectedEventsTranslator and
 * detached again in Dispose, which the callers run through using blocks.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Controls.Selection;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Layout;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;

namespace PlasticAvalonia.WorkspaceWindow.ExplorerDialogs
{
    internal class BranchesExplorerDialog : PlasticDialog, IGetFilter, IDisposable
    {
        internal TreeDataGrid Table
        {
            get { return mBranchesTable.Tree; }
        }

        internal Button RefreshButton
        {
            get { return mRefreshButton; }
        }

        internal Button OkButton
        {
            get { return mOkButton; }
        }

        internal Button CancelButton
        {
            get { return mCancelButton; }
        }

        /// <summary>
        /// Asks for a single branch in single-selection mode with no workspace. It returns null
        /// when the dialog is cancelled or fails. Otherwise it returns the first selected branch,
        /// which in single-selection mode is the only one.
        /// </summary>
        internal static async System.Threading.Tasks.Task<BranchInfo> AskForBranchAsync(
            Window window,
            string query,
            GuiHelpEvents guiHelpEvents)
        {
            List<BranchInfo> branches = await RunDialogAsync(
                window, null, query, false, guiHelpEvents);

            return branches == null ? null : branches[0];
        }

        /// <summary>
        /// Synchronous variant that allows multiple selection and passes the workspace on to the
        /// view filler. It returns null on anything but OK; otherwise it returns every selected
        /// branch in the order GetAllSelection yields them.
        /// </summary>
        internal static List<BranchInfo> AskForBranchesInWorkspace(
            Window window,
            WorkspaceInfo wkInfo,
            string query,
            GuiHelpEvents guiHelpEvents)
        {
            return RunDialog(window, wkInfo, query, true, guiHelpEvents);
        }

        /// <summary>
        /// Passed to the cell renderer in BuildComponents so it can ask the view filler for the
        /// working branch. It reads mFillBranchesView, so it depends on the constructor having
        /// created the filler.
        /// </summary>
        BranchInfo GetWorkingBranch()
        {
            return mFillBranchesView.GetWorkingBranch();
        }

        static async System.Threading.Tasks.Task<List<BranchInfo>> RunDialogAsync(
            Window window,
            WorkspaceInfo wkInfo,
            string query,
            bool allowsMultipleSelection,
            GuiHelpEvents guiHelpEvents)
        {
            // Any exception from building or showing the dialog is reported through
            // GUIExceptionHandler and becomes a null result, the same value a cancel gives.
            try
            {
                using (BranchesExplorerDialog dialog = new BranchesExplorerDialog(
                           wkInfo, query, allowsMultipleSelection, guiHelpEvents, window))
                {
                    if (await dialog.ShowDialog<DialogResult>(window) != DialogResult.OK)
                        return null;

                    // The selection holds tree nodes, and each is cast to BranchTreeNode to reach
                    // its BranchInfo. This runs inside the using block, before Dispose tears the
                    // table down.
                    return dialog.mBranchesTable.GetAllSelection().
                        ConvertAll<BranchInfo>(b => ((BranchTreeNode)b).BranchInfo);
                }
            }
            catch (Exception ex)
            {
                GUIExceptionHandler.HandleException(ex);
                return null;
            }
        }

        static List<BranchInfo> RunDialog(
            Window window,
            WorkspaceInfo wkInfo,
            string query,
            bool allowsMultipleSelection,
            GuiHelpEvents guiHelpEvents)
        {
            // Blocks in ShowDialogSync until the dialog closes. Exceptions are not caught here and
            // reach the caller.
            using (BranchesExplorerDialog dialog = new BranchesExplorerDialog(
                wkInfo, query, allowsMultipleSelection, guiHelpEvents, window))
            {
                if (dialog.ShowDialogSync<DialogResult>(window) != DialogResult.OK)
                    return null;

                return dialog.mBranchesTable.GetAllSelection().
                    ConvertAll<BranchInfo>(b => ((BranchTreeNode)b).BranchInfo);
            }
        }

        BranchesExplorerDialog(
            WorkspaceInfo wkInfo,
            string query,
            bool allowsMultipleSelection,
            GuiHelpEvents guiHelpEvents,
            Window parent)
            : base(parent)
        {
            // Must exist before BuildComponents, which registers every event handler through it.
            // Dispose later unregisters them with this same instance.
            mEventsTranslator = new ProtectedEventsTranslator();

            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.AskForBranchCaption);
            Width = DIALOG_WIDTH;

            mQuery = query;

            // Builds every control and wires its events. The progress controls it returns are
            // needed only to construct the view filler below.
            BuildComponents(
                allowsMultipleSelection, out mBranchesTable, out mFilterEntry,
                out mRefreshButton, out mOkButton, out mCancelButton,
                out IProgressControls progressControls);

            // The dialog is passed in as this, so the filler can reach it through the interfaces
            // it implements, such as IGetFilter.
            mFillBranchesView = new Views.QueryViews.Branches.FillBranchesView(
                mBranchesTable, wkInfo, progressControls,
                GuiHelp.ForPlastic(), guiHelpEvents, null, null, null, null,
                this, null);

            // Runs the first query as soon as the dialog is built, before it is shown.
            Refresh();
        }

        /// <summary>
        /// Detaches each handler that BuildComponents and CreateButtonsArea attached, using the
        /// same translator, then disposes the filter entry and the table. The callers' using blocks
        /// run this after the selection has been read.
        /// </summary>
        void IDisposable.Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mOkButton, OkButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mRefreshButton, RefreshButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetDoubleTappedEvent(
                mBranchesTable.Tree, BranchesTable_DoubleTapped, 
                mEventsTranslator);
            EventExceptionsCatcher.UnsetSelectionChangedEvent(
                mBranchesTable.Tree.RowSelection, Selection_SelectionChanged,
                mEventsTranslator);
            mFilterEntry.Dispose();
            mBranchesTable.Dispose();
        }

        /// <summary>
        /// Let the view filler read and clear the text typed into the filter entry.
        /// </summary>
        Filter IGetFilter.Get()
        {
            return mFilterEntry.GetFilter();
        }

        void IGetFilter.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        void RefreshButton_Click(object sender, EventArgs args)
        {
            Refresh();
        }

        /// <summary>
        /// Hands the raw event to ProcessDataGridEvent, along with the tree and the callback to
        /// run.
        /// </summary>
        void BranchesTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mBranchesTable.Tree, OnBranchesTableDoubleTapped, args);
        }

        /// <summary>
        /// Selection changes are what re-evaluate the OK button once the dialog is built.
        /// </summary>
        void Selection_SelectionChanged(object sender, EventArgs e)
        {
            UpdateIsEnabledOkButton();
        }

        void OkButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.OK);
        }

        void CancelButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// A double-tap closes the dialog only when OK is enabled, that is, when a row is selected.
        /// With nothing selected it is ignored.
        /// </summary>
        void OnBranchesTableDoubleTapped()
        {
            if (!mOkButton.IsEnabled)
                return;

            ((IPlasticDialogCloser)this).CloseDialog();
        }

        /// <summary>
        /// Runs mQuery in list mode. The refresh button calls this too, so it re-runs the same
        /// query.
        /// </summary>
        void Refresh()
        {
            mFillBranchesView.FillView(
                mQuery, null,
                FillBranchesView.ViewMode.List, false, null, null, null);
        }

        void UpdateIsEnabledOkButton()
        {
            // A missing RowSelection counts as no selection and leaves OK disabled.
            mOkButton.IsEnabled = mBranchesTable.Tree.RowSelection?.SelectedItem != null;
        }

        void BuildComponents(
            bool allowsMultipleSelection,
            out PlasticTree<BranchTreeNode> branchesTable,
            out FilterEntry filterEntry,
            out Button refreshButton,
            out Button okButton,
            out Button cancelButton,
            out IProgressControls progressControls)
        {
            SetTitle(PlasticLocalization.GetString(
                PlasticLocalization.Name.AskForBranchCaption));

            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.AskForBranchExplanation));

            // Cell rendering and search are fixed to list mode, the same mode Refresh uses. Single
            // or multiple selection follows the caller's flag.
            branchesTable = new PlasticTree<BranchTreeNode>(
                BranchesViewTreeDefinition.BuildColumns(),
                BranchesViewTreeDefinition.BuildCellRenderFunction(
                    GetWorkingBranch, () => FillBranchesView.ViewMode.List, () => false),
                BranchesViewTreeDefinition.BuildSearchValueFunction(
                    () => FillBranchesView.ViewMode.List),
                null,
                null,
                null,
                new BranchesViewTreeDefinition.EqualityComparer(),
                BranchesViewTreeDefinition.BuildColumnComparers(),
                allowsMultipleSelection ?
                    SelectionType.Multiple : SelectionType.Single,
                PlasticLocalization.GetString(PlasticLocalization.Name.NoItemsToShow),
                true,
                BranchesViewTreeDefinition.NAME,
                new Thickness(),
                null,
                null);
            branchesTable.Tree.Height = BRANCHES_TABLE_HEIGHT;
            // Expanders are hidden because the rows are shown as a flat list.
            TreeDataGridProperties.SetAreExpandersVisible(branchesTable.Tree, false);
            EventExceptionsCatcher.SetDoubleTappedEvent(
                branchesTable.Tree, BranchesTable_DoubleTapped,
                mEventsTranslator);
            EventExceptionsCatcher.SetSelectionChangedEvent(
                branchesTable.Tree.RowSelection, Selection_SelectionChanged,
                mEventsTranslator);

            AddComponents(
                CreateButtonsArea(branchesTable, out filterEntry, out refreshButton),
                branchesTable.Tree);

			// Holds the progress bar and label on the left of the buttons row. Both feed the
			// progress controls created at the end of this method.
			ValidationArea progress = new ValidationArea();
			AddLeftPanelInButtonsArea(progress);

            okButton = Buttons.CreatePrimaryButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.OkButton));
            // Stays disabled until UpdateIsEnabledOkButton sees a selection. IsDefault lets Enter
            // trigger it, and IsCancel on the Cancel button lets Escape trigger Cancel.
            okButton.IsEnabled = false;
            okButton.IsDefault = true;
            EventExceptionsCatcher.SetClickEvent(
                okButton, OkButton_Click, mEventsTranslator);

            cancelButton = Buttons.CreateButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.CancelButton));
            cancelButton.IsCancel = true;
            EventExceptionsCatcher.SetClickEvent(
                cancelButton, CancelButton_Click, mEventsTranslator);

            AddButtons(okButton, cancelButton, null);

            // The refresh button and the table are handed to the progress controls alongside the
            // bar and label.
            progressControls = new ProgressControlsForDialogs(
                progress.Progress, progress.Label,
                new Control[] { refreshButton, branchesTable.Tree });
        }

        Panel CreateButtonsArea(
            IFilterableTable filterableTable,
            out FilterEntry filterEntry,
            out Button refreshButton)
        {
            DockPanel result = new DockPanel();
            // With LastChildFill off, the filter entry keeps its own width at the right instead of
            // stretching to fill the space between the two children.
            result.LastChildFill = false;

            filterEntry = new FilterEntry(filterableTable, this);

            refreshButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.Refresh),
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonRefreshTooltip));
            EventExceptionsCatcher.SetClickEvent(
                refreshButton, RefreshButton_Click, mEventsTranslator);

            DockPanel.SetDock(refreshButton, Dock.Left);
            DockPanel.SetDock(filterEntry, Dock.Right);

            result.Children.Add(refreshButton);
            result.Children.Add(filterEntry);

            return result;
        }

        readonly FillBranchesView mFillBranchesView;
        readonly PlasticTree<BranchTreeNode> mBranchesTable;
        readonly FilterEntry mFilterEntry;
        readonly Button mRefreshButton;
        readonly Button mOkButton;
        readonly Button mCancelButton;
        readonly string mQuery;
        readonly ProtectedEventsTranslator mEventsTranslator;

        /// <summary>
        /// Dialog width and table height, in Avalonia's device-independent units.
        /// </summary>
        const int DIALOG_WIDTH = 800;
        const int BRANCHES_TABLE_HEIGHT = 300;
    }
}
