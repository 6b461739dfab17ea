/*
 * Shows a modal dialog that searches the network for servers and lets the user pick one. The
 * static DiscoverServersAsync builds the dialog. Its constructor lays out the filter entry, server
 * table and buttons, hands the table an observable collection that starts empty, and then starts
 * an AutoDiscoveryClient plus a 200 ms timer. Each tick copies newly found servers into that
 * collection until 50 seconds pass. The search then stops and, if the table is still empty, an
 * error replaces the progress text. Disposal runs when the static method's using block ends; it
 * unhooks every event the dialog hooked and stops the search.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;

using AvaloniaEdit.Utils;

using Codice.Client.Common;
using Codice.Client.Common.Threading;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;

using PlasticGui;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal class DiscoverServersDialog : PlasticDialog, IDisposable
    {
        /// <summary>
        /// Returns the selected server when the user confirms with OK. It returns null when the
        /// dialog is cancelled, when it is confirmed with no selected row, or when any exception
        /// occurs. Exceptions are reported through GUIExceptionHandler rather than rethrown, so
        /// callers only need to check for null.
        /// </summary>
        internal static async Task<DiscoveredServer> DiscoverServersAsync(Window window)
        {
            try
            {
                using DiscoverServersDialog dialog = new(window);

                if (await dialog.ShowDialog<DialogResult>(window) != DialogResult.Ok)
                    return null;

                // A confirmed dialog with an empty selection is treated like a cancel, so
                // GetSelectedRow is only reached when a row exists.
                if (dialog.mServersTable.Table.RowSelection.Count == 0)
                    return null;

                return dialog.mServersTable.GetSelectedRow();
            }
            catch (Exception e)
            {
                GUIExceptionHandler.HandleException(e);
                return null;
            }
        }

        DiscoverServersDialog(Window window) : base(window)
        {
            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.DiscoverServersButton);

            Width = DIALOG_WIDTH;

            // BuildComponents must run first, because it creates the table, the filter entry and
            // the progress controls that the next two calls use.
            BuildComponents();

            // The table receives the still-empty mDiscoveredServers collection, no rows to select
            // and the current filter text. TimerTickDelegate later appends found servers to this
            // same collection.
            mServersTable.FillEntriesAndSelectRows(
                mDiscoveredServers, null, mFilterEntry.GetText());

            StartDiscoveryService();
        }

        /// <summary>
        /// Unhooks the four handlers that BuildComponents attached, disposes the table and filter
        /// entry, then stops the timer and the discovery client. It also runs from the failure path
        /// in StartDiscoveryService.
        /// </summary>
        void IDisposable.Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(mOkButton,
                OkButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mCancelButton,
                CancelButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetDoubleTappedEvent(
                mServersTable.Table,
                ServersTable_DoubleTapped, mEventsTranslator);
            EventExceptionsCatcher.UnsetSelectionChangedEvent(
                mServersTable.Table.RowSelection,
                Selection_SelectionChanged, mEventsTranslator);

            mServersTable.Dispose();
            mFilterEntry.Dispose();

            StopDiscoveryService();
        }

        void OkButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Cancel);
        }

        void ServersTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(mServersTable.Table,
                OnServersTableDoubleTapped,
                args);
        }

        void Selection_SelectionChanged(object sender, EventArgs e)
        {
            UpdateIsEnabledOkButton();
        }

        void OnServersTableDoubleTapped()
        {
            // The OK button's enabled state serves as the test for a selected row, so a double tap
            // with nothing selected leaves the dialog open.
            if (!mOkButton.IsEnabled)
                return;

            ((IPlasticDialogCloser)this).CloseDialog();
        }

        /// <summary>
        /// The parameter is unused; it exists only so the method fits the table's selection-changed callback.
        /// </summary>
        void UpdateIsEnabledOkButton(
            IEnumerable<DiscoveredServer> items = null)
        {
            // Enabled exactly while at least one row is selected. It is refreshed both by the
            // table's own callback and by the RowSelection SelectionChanged handler.
            mOkButton.IsEnabled = mServersTable.GetSelectedRowsCount() > 0;
        }

        void StartDiscoveryService()
        {
            // If any step below fails, the catch disposes the dialog, stopping whatever client or
            // timer had already started, and rethrows. The exception leaves the constructor, so
            // the using in DiscoverServersAsync never gets the dialog and cannot dispose it
            // itself.
            try
            {
                mProgressControls.ShowProgress(PlasticLocalization.GetString(
                    PlasticLocalization.Name.SearchingForServers));

                // Environment.TickCount is the number of milliseconds since system start;
                // AutoDiscoveryTookTooLong measures the timeout from this value.
                mDiscoveryStarted = Environment.TickCount;

                mDiscoveryClient = new AutoDiscoveryClient();
                mDiscoveryClient.Start();

                // The timer calls TimerTickDelegate every 200 ms until StopDiscoveryService stops
                // it.
                mPlasticTimer = ThreadWaiter.GetTimer(
                    TIMER_INTERVAL_MS, TimerTickDelegate);

                mPlasticTimer.Start();
            }
            catch
            {
                ((IDisposable)this).Dispose();
                throw;
            }
        }

        /// <summary>
        /// Called both on timeout and from Dispose. The client is set to null after stopping, so a
        /// second call skips it. The timer is not cleared, so a second call stops it again.
        /// </summary>
        void StopDiscoveryService()
        {
            if (mPlasticTimer != null)
                mPlasticTimer.Stop();

            if (mDiscoveryClient != null)
            {
                mDiscoveryClient.Stop();
                mDiscoveryClient = null;
            }
        }

        void TimerTickDelegate()
        {
            // Past the timeout, discovery stops and the no-servers error may be shown; no further
            // batch is read.
            if (AutoDiscoveryTookTooLong())
            {
                StopDiscoveryService();

                ShowFinishedInfo();

                return;
            }

            List<DiscoveredServer> newDiscoveredServers =
                mDiscoveryClient.GetNewDiscoveredServers();

            // An empty batch leaves the progress text showing. The first non-empty batch hides it,
            // and every non-empty batch is appended to the collection the table was filled from.
            if (newDiscoveredServers.Count == 0)
                return;

            mProgressControls.HideProgress();

            mDiscoveredServers.AddRange(newDiscoveredServers);
        }

        bool AutoDiscoveryTookTooLong()
        {
            // Int subtraction wraps around, so the elapsed time stays correct when TickCount rolls
            // over to negative values. Example: a start of 1000 and a current value of 51001 give
            // 50001 > 50000, so the search ends just over 50 seconds in.
            return Environment.TickCount - mDiscoveryStarted > SEARCH_TIMEOUT_MS;
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(
                PlasticLocalization.Name.DiscoverServersButton));

            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.DiscoverServersExplanation));

            // Headers are hidden. The last argument lets the table itself refresh the OK button
            // when it reports a selection change.
            mServersTable = new PlasticTable<DiscoveredServer>(
                ServersTableDefinition.BuildColumns(),
                ServersTableDefinition.BuildCellRenderFunction(),
                ServersTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<DiscoveredServer>.Default,
                ServersTableDefinition.BuildColumnComparers(),
                ServersTableDefinition.BuildFilterFunction(),
                columnStateRequest: 0,
                emptyText: PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiscoverServersListEmpty),
                hideHeaders: true,
                ServersTableDefinition.NAME,
                new Avalonia.Thickness(1),
                UpdateIsEnabledOkButton);

            mServersTable.Table.Height = SERVERS_TABLE_HEIGHT;

            EventExceptionsCatcher.SetDoubleTappedEvent(
                mServersTable.Table,
                ServersTable_DoubleTapped, mEventsTranslator);
            EventExceptionsCatcher.SetSelectionChangedEvent(
                mServersTable.Table.RowSelection,
                Selection_SelectionChanged, mEventsTranslator);

            mFilterEntry = new FilterEntry(mServersTable, this);

            OverlayProgressControl overlayProgressControl =
                new OverlayProgressControl(mServersTable.Table);

            AddComponents(mFilterEntry, overlayProgressControl);

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.OkButton));
            // OK starts disabled because nothing is selected yet. IsDefault lets Enter press it,
            // and IsCancel below lets Escape press Cancel.
            mOkButton.IsEnabled = false;
            mOkButton.IsDefault = true;
            EventExceptionsCatcher.SetClickEvent(
                mOkButton,
                OkButton_Click, mEventsTranslator);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            EventExceptionsCatcher.SetClickEvent(
                mCancelButton,
                CancelButton_Click, mEventsTranslator);

            AddButtons(mOkButton, mCancelButton, null);

            // No action controls: the filter entry and the table stay usable while the search
            // shows progress.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label);
        }

        void ShowFinishedInfo()
        {
            // When the table already holds rows, the progress area is left as it is. Otherwise the
            // progress indicator is replaced by the no-servers error.
            if (mServersTable.Table.Rows.Count > 0)
                return;

            mProgressControls.HideProgress();
            mProgressControls.ShowError(PlasticLocalization.GetString(
                PlasticLocalization.Name.NoServersFound));
        }

        /// <summary>
        /// Only TimerTickDelegate adds to this collection; the constructor gave it to the table.
        /// </summary>
        readonly ObservableCollection<DiscoveredServer> mDiscoveredServers = new();
        readonly ProtectedEventsTranslator mEventsTranslator = new();

        PlasticTable<DiscoveredServer> mServersTable;
        Button mOkButton;
        Button mCancelButton;

        IPlasticTimer mPlasticTimer;
        IProgressControls mProgressControls;
        AutoDiscoveryClient mDiscoveryClient;
        /// <summary>
        /// Environment.TickCount value recorded when discovery started.
        /// </summary>
        int mDiscoveryStarted;

        FilterEntry mFilterEntry;

        /// <summary>
        /// Fifty seconds of searching at one tick per 200 ms is about 250 ticks before the timeout.
        /// </summary>
        const int SEARCH_TIMEOUT_MS = 50000;
        const int TIMER_INTERVAL_MS = 200;
        const int SERVERS_TABLE_HEIGHT = 200;
        const int DIALOG_WIDTH = 650;
    }
}
