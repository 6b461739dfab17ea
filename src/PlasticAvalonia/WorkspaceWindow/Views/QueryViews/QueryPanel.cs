/*
 * A query bar for one view type of one workspace: a drop-down text box holding the query history,
 * plus execute, reset, clear-history and set-as-default buttons. Queries are read from and written
 * to ViewQueryStorer for the workspace. The drop-down items are refilled from that store after
 * every change. Enter or Execute asks the owning view to refresh. Edits that drop the required
 * beginning text are reverted to it. Handlers are attached while the controls are built and
 * detached only in Dispose, so Dispose must be called when the panel is discarded.
 */
using System;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System.Text;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;
using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews
{
    internal class QueryPanel :  StackPanel, IQueryPanel
    {
        internal DropDownTextBox Query { get { return mQueryDropDownTextBox; } }
        internal Button ClearHistoryButton { get { return mClearHistoryButton; } }
        internal Button ExecuteButton { get { return mExecuteButton; } }
        internal Button ResetQueryButton { get { return mResetQueryButton; } }
        /// <summary>
        /// This is the last committed query, set by LoadQuery or UpdateQuery. It can differ from
        /// the text currently typed in the box.
        /// </summary>
        internal string QueryValue { get { return mCurrentQuery; } }
        internal string BeginningQuery { get { return mBeginningQuery; } }

        /// <summary>
        /// The controls are built before the panel is hidden. It stays hidden until Show or
        /// ChangeVisibility is called.
        /// </summary>
        internal QueryPanel(WorkspaceInfo wkInfo, IRefreshableView view, ViewType viewType, string beginningQuery)
        {
            mWkInfo = wkInfo;
            mViewRefresher = view;
            mViewType = viewType;
            mBeginningQuery = beginningQuery;

            BuildComponents();

            IsVisible = false;
        }

        void IQueryPanel.LoadQuery(string customQuery)
        {
            LoadQuery(customQuery);
        }

        /// <summary>
        /// Detaches every handler that CreateQueryPanel and CreateButtonsPanel attached, passing
        /// the same translator. The controls themselves stay in the panel.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(mExecuteButton, ExecuteButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mResetQueryButton, ResetQueryButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mClearHistoryButton, ClearQueryHistoryButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mSetAsDefaultQueryButton, SetDefaultQueryButton_Click, mEventsTranslator);

            EventExceptionsCatcher.UnsetObservableTextProperty(mQueryDropDownTextBox, Query_TextChanged, mEventsTranslator);
            EventExceptionsCatcher.UnsetKeyDownEvent(mQueryDropDownTextBox, Query_KeyDown, mEventsTranslator);
        }

        internal void Show()
        {
            IsVisible = true;
        }

        internal void ChangeVisibility()
        {
            IsVisible = !IsVisible;
        }

        internal void LoadDefaultQuery()
        {
            LoadQuery(GetDefaultQuery(
                mWkInfo, mViewType));
        }

        /// <summary>
        /// A query missing from the drop-down is first stored and the history reloaded, so it gets
        /// an index. For example, loading a new query "q" adds it, refills the items, then selects
        /// its new index and sets the text.
        /// </summary>
        internal void LoadQuery(string customQuery)
        {
            int dropDownIndex = mQueryDropDownTextBox.IndexOfItem(customQuery);

            if (dropDownIndex == COULD_NOT_FIND_ITEM)
            {
                ViewQueryStorer.Get(mWkInfo).AddQuery(mViewType, customQuery);
                ReloadQueryHistory();

                // If the second lookup still misses, -1 is assigned below, which leaves nothing
                // selected while the text is still set.
                dropDownIndex = mQueryDropDownTextBox.IndexOfItem(customQuery);
            }

            mCurrentQuery = customQuery;

            ( (SelectingItemsControl)mQueryDropDownTextBox.DropDown).SelectedIndex = dropDownIndex;
            SetDropDownTextBoxText(mQueryDropDownTextBox, customQuery);
        }

        /// <summary>
        /// On the UI thread the text is set at once. Otherwise it is queued through
        /// PlasticDispatcher, so the text may not be set yet when this returns. The caret is placed
        /// at the end of the text.
        /// </summary>
        static void SetDropDownTextBoxText(DropDownTextBox queryDropDownTextBox, string customQuery)
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                DoSetDropDownTextBox();
                return;
            }

            PlasticDispatcher.InvokeAsync(DoSetDropDownTextBox);

            void DoSetDropDownTextBox()
            {
                queryDropDownTextBox.Text = customQuery;
                queryDropDownTextBox.CaretIndex = customQuery.Length;
            }
        }

        internal void ReloadQueryHistory()
        {
            mQueryDropDownTextBox.FillItems(
                GetQueriesOrderedByDate(mWkInfo, mViewType));
        }

        /// <summary>
        /// Shows only the given query and does not read or change the store.
        /// </summary>
        internal void ReloadQueryHistory(string customQuery)
        {
            mQueryDropDownTextBox.FillItems(new string[] { customQuery });
        }

        /// <summary>
        /// Commits typed text as the current query and adds it to the stored history. Empty text,
        /// or text equal to the current query, changes nothing. This does not refresh the view.
        /// </summary>
        internal void UpdateQuery()
        {
            if (string.IsNullOrEmpty(mQueryDropDownTextBox.Text))
                return;

            if (mCurrentQuery.Equals(mQueryDropDownTextBox.Text))
                return;

            mCurrentQuery = mQueryDropDownTextBox.Text;

            ViewQueryStorer.Get(mWkInfo).AddQuery(mViewType, mCurrentQuery);
            ReloadQueryHistory();
        }

        internal void UpdateBeginningQuery(string beginningQuery)
        {
            mBeginningQuery = beginningQuery;
        }

        /// <summary>
        /// The text must keep mBeginningQuery as its prefix. Any edit that breaks the prefix
        /// replaces the whole text with the beginning query, not just the prefix. The reload is
        /// queued rather than run inside the text notification.
        /// </summary>
        void Query_TextChanged(string text)
        {
            if (text.StartsWith(mBeginningQuery))
                return;

            PlasticDispatcher.InvokeAsync(() => LoadQuery(mBeginningQuery));
        }

        /// <summary>
        /// Only Enter is consumed. Other keys keep their normal handling.
        /// </summary>
        void Query_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (!KeyboardEvents.IsEnterPressed(keyEvent))
                return;

            keyEvent.Handled = true;
            mViewRefresher.Refresh();
        }

        void ExecuteButton_Click(object sender, EventArgs e)
        {
            mViewRefresher.Refresh();
        }

        /// <summary>
        /// The store resets the view type and returns its default. An empty result leaves the panel
        /// and view untouched. The history is reloaded before LoadQuery, so the default is found
        /// among the items and selected rather than stored again.
        /// </summary>
        void ResetQueryButton_Click(object sender, EventArgs e)
        {
            string defaultQuery = ViewQueryStorer.Get(mWkInfo).Reset(mViewType);

            if (string.IsNullOrEmpty(defaultQuery))
                return;

            ReloadQueryHistory();
            LoadQuery(defaultQuery);

            mViewRefresher.Refresh();
        }

        /// <summary>
        /// After clearing, the reload shows just the default query, because GetQueriesOrderedByDate
        /// substitutes it for an empty history.
        /// </summary>
        void ClearQueryHistoryButton_Click(object sender, EventArgs e)
        {
            ViewQueryStorer.Get(mWkInfo).ClearHistory(mViewType);
            ReloadQueryHistory();
        }

        /// <summary>
        /// Saves the text as typed, even if uncommitted. It neither updates mCurrentQuery nor
        /// refreshes the view.
        /// </summary>
        void SetDefaultQueryButton_Click(object sender, EventArgs e)
        {
            ViewQueryStorer.Get(mWkInfo).SetDefaultQuery(
                mViewType, mQueryDropDownTextBox.Text);
        }

        /// <summary>
        /// Guarantees at least one item and a non-empty first item. For example, [] gives
        /// [default], and ["", "q1"] gives [default, "q1"]. The array returned by the store is
        /// modified in place.
        /// </summary>
        static string[] GetQueriesOrderedByDate(WorkspaceInfo wkInfo, ViewType viewType)
        {
            string[] queries = ViewQueryStorer.Get(wkInfo).GetQueriesOrderedByDate(viewType);

            if (queries.Length == 0)
                return new string[] { GetDefaultQuery(wkInfo, viewType) };

            if (string.IsNullOrEmpty(queries[0]))
                queries[0] = GetDefaultQuery(wkInfo, viewType);

            return queries;
        }

        static string GetDefaultQuery(WorkspaceInfo wkInfo, ViewType viewType)
        {
            return ViewQueryStorer.Get(wkInfo).GetDefaultQuery(viewType);
        }

        /// <summary>
        /// The query row is above the buttons row, and the buttons row is offset 5 below it.
        /// </summary>
        void BuildComponents()
        {
            this.Margin = new Thickness(5, 0, 5, 5);

            Panel queryPanel = CreateQueryPanel();
            Panel buttonsPanel = CreateButtonsPanel();
            buttonsPanel.Margin = new Thickness(0, 5, 0, 0);

            this.Children.Add(queryPanel);
            this.Children.Add(buttonsPanel);
        }

        Panel CreateQueryPanel()
        {
            TextBlock queryLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.FilterLabel));

            // mCurrentQuery is still empty at this point, so the box starts empty until a query is
            // loaded.
            mQueryDropDownTextBox = TextBoxes.CreateDropDownTextBox(
                mCurrentQuery, new ContextMenu());
            EventExceptionsCatcher.SetObservableTextProperty(mQueryDropDownTextBox, Query_TextChanged, mEventsTranslator);
            EventExceptionsCatcher.SetKeyDownEvent(mQueryDropDownTextBox, Query_KeyDown, mEventsTranslator);

            mExecuteButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ExecuteButton));

            EventExceptionsCatcher.SetClickEvent(mExecuteButton, ExecuteButton_Click, mEventsTranslator);

            return EntriesPacker.CreateEntriesHPanel(
                QUERY_LABEL_LEFT_MARGIN,
                queryLabel,
                mQueryDropDownTextBox,
                mExecuteButton);
        }

        Panel CreateButtonsPanel()
        {
            mResetQueryButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ResetButton));

            EventExceptionsCatcher.SetClickEvent(mResetQueryButton, ResetQueryButton_Click, mEventsTranslator);

            mClearHistoryButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ClearQueryHistoryButton));

            EventExceptionsCatcher.SetClickEvent(mClearHistoryButton, ClearQueryHistoryButton_Click, mEventsTranslator);

            mSetAsDefaultQueryButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SetAsDefaultQueryButton));

            EventExceptionsCatcher.SetClickEvent(mSetAsDefaultQueryButton, SetDefaultQueryButton_Click, mEventsTranslator);

            // The same left margin as the query row lines the buttons up under the text box.
            return EntriesPacker.CreateEntryHPanel(
                QUERY_LABEL_LEFT_MARGIN,
                EntriesPacker.CreateLeftAlignedButtonsPanel(
                    mResetQueryButton, mClearHistoryButton, mSetAsDefaultQueryButton));
        }

        /// <summary>
        /// mBeginningQuery is the prefix that Query_TextChanged keeps in the text.
        /// UpdateBeginningQuery can replace it.
        /// </summary>
        string mCurrentQuery = string.Empty;
        string mBeginningQuery;

        readonly WorkspaceInfo mWkInfo;
        readonly IRefreshableView mViewRefresher;
        readonly ViewType mViewType;

        /// <summary>
        /// This same instance is passed to every Set and Unset call on the events.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        DropDownTextBox mQueryDropDownTextBox;
        Button mExecuteButton;
        Button mResetQueryButton;
        Button mClearHistoryButton;
        Button mSetAsDefaultQueryButton;

        const int QUERY_LABEL_LEFT_MARGIN = 40;
        /// <summary>
        /// IndexOfItem returns this value when the query is not among the drop-down items.
        /// </summary>
        const int COULD_NOT_FIND_ITEM = -1;
    }
}
