/*
 * Displays a scrollable list of saved filters of any IFilter type, or a placeholder when the list
 * is empty. User actions on each entry become calls on an ISavedFiltersOperations supplied by the
 * owner. The owner calls LoadConfiguration first to install an observable copy of its list, then
 * Append and Remove to keep that copy in step. Each of these rechecks the item count and swaps the
 * panel's content between the scroll viewer and the empty-state panel. Each row is a recyclable
 * SavedFilterItem that attaches its handlers when it gets a filter as data context and detaches
 * them when it loses it or its container is cleared; Dispose detaches the panel's own clearing
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.Client.BaseCommands.LayoutFilters;

using PlasticGui;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    // Need the constraint because we use IFilter.FilterName
    internal class SavedFiltersPanel<TFilter> : DockPanel where TFilter : IFilter
    {
        internal SavedFiltersPanel(ISavedFiltersOperations operations)
        {
            BuildComponents(operations);
        }

        internal void LoadConfiguration(List<TFilter> filters)
        {
            // A null list leaves any existing ItemsSource in place, so the items already shown
            // stay and only the placeholder check runs again.
            if (filters != null)
            {
                // The filters are copied into an ObservableCollection, so Append and Remove later
                // change this copy and not the caller's list, and the ItemsControl updates from
                // its change notifications.
                mSavedFiltersList.ItemsSource = new ObservableCollection<TFilter>(filters);
            }

            SetupEmptyStateVisibility();
        }

        /// <summary>
        /// Requires that LoadConfiguration has installed an ObservableCollection; while ItemsSource
        /// is still null the cast gives null and Add throws. Visibility is refreshed before
        /// scrolling so the list is back in the visual tree when ScrollIntoView is asked to show
        /// the new filter.
        /// </summary>
        internal void Append(TFilter filter)
        {
            ((ObservableCollection<TFilter>)mSavedFiltersList.ItemsSource).Add(filter);

            SetupEmptyStateVisibility();

            mSavedFiltersList.ScrollIntoView(filter);
        }

        /// <summary>
        /// Same precondition as Append. ObservableCollection.Remove drops only the first entry
        /// equal to the filter and does nothing if none matches; removing the last entry brings the
        /// placeholder back.
        /// </summary>
        internal void Remove(TFilter filter)
        {
            ((ObservableCollection<TFilter>)mSavedFiltersList.ItemsSource).Remove(filter);

            SetupEmptyStateVisibility();
        }

        /// <summary>
        /// Detaches only the panel's container-clearing handler, through the same translator
        /// instance that BuildComponents used to attach it; each row detaches its own handlers in
        /// UnsetEvents.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetContainerClearingEvent(
                mSavedFiltersList,
                ItemContainerGenerator_ContainerClearing,
                mEventsTranslator);
        }

        /// <summary>
        /// Reads Items rather than ItemsSource, so a list that was never loaded counts as empty and
        /// shows the placeholder.
        /// </summary>
        void SetupEmptyStateVisibility()
        {
            if (mSavedFiltersList.Items.Count == 0)
            {
                ShowEmptyStatePanel();
                return;
            }

            HideEmptyStatePanel();
        }

        void ShowEmptyStatePanel()
        {
            // Clearing first leaves exactly one content child; without it, repeated calls would
            // stack the placeholder and the scroll viewer side by side in the dock panel.
            Children.Clear();

            this.AddChildren(
                null,
                null,
                mSavedFiltersEmptyStatePanel,
                null,
                null);
        }

        void HideEmptyStatePanel()
        {
            Children.Clear();

            this.AddChildren(
                null,
                null,
                mScrollViewer,
                null,
                null);
        }

        /// <summary>
        /// Runs as each container is cleared, including the last item described in the note below,
        /// and detaches that row's handlers so a discarded SavedFilterItem stops reacting to clicks
        /// and keys.
        /// </summary>
        void ItemContainerGenerator_ContainerClearing(object sender, ContainerClearingEventArgs e)
        {
            // Containers that are not ContentPresenters, or that hold something other than a
            // TFilter, are left alone.
            if (!(e.Container is ContentPresenter contentPresenter))
                return;

            if (contentPresenter.DataContext is not TFilter)
                return;

            // ItemContainerGenerator has a bug in which it doesn't raise
            // the "Remove" NotifyCollectionChangedAction for the last item
            // so it keeps the events registered when trying to clear full ListBox,
            // ItemsControl...
            SavedFilterItem savedFilterItem =
                contentPresenter.FindDescendantOfType<SavedFilterItem>();
            // A presenter whose row has not been built has no SavedFilterItem descendant, and it
            // is skipped.
            if (savedFilterItem == null)
                return;

            savedFilterItem.UnsetEvents();
        }

        void BuildComponents(ISavedFiltersOperations operations)
        {
            // Both children are added here so that each exists from construction. The first
            // SetupEmptyStateVisibility call, made from LoadConfiguration, clears them and keeps
            // one.
            mSavedFiltersEmptyStatePanel = new SavedFiltersEmptyStatePanel();

            this.AddChildren(
                null,
                null,
                mSavedFiltersEmptyStatePanel,
                null,
                null);

            mSavedFiltersList = new ItemsControl();

            // Each TFilter item is shown by a new SavedFilterItem that shares the owner's
            // operations. The true argument lets Avalonia recycle built rows for other filters,
            // which is why SavedFilterItem rebinds in OnDataContextChanged.
            mSavedFiltersList.DataTemplates.Add(
                new FuncDataTemplate<TFilter>(
                    (_, __) => new SavedFilterItem(operations),
                    true));

            // Hooked up before the list can have items, so every cleared container passes through
            // ItemContainerGenerator_ContainerClearing.
            EventExceptionsCatcher.SetContainerClearingEvent(
                mSavedFiltersList,
                ItemContainerGenerator_ContainerClearing,
                mEventsTranslator);

            mScrollViewer = new ScrollViewer();

            // The list is wrapped in this viewer, and the viewer, not the list, is what gets
            // swapped with the placeholder.
            mScrollViewer.Content = mSavedFiltersList;

            this.AddChildren(
                null,
                null,
                mScrollViewer,
                null,
                null);
        }

        /// <summary>
        /// One row: normally the filter button plus an options button that shows on hover, whose
        /// flyout offers rename and delete. In edit mode both are replaced by a text box with
        /// inline save and cancel buttons.
        /// </summary>
        internal class SavedFilterItem : DockPanel
        {
            internal Button FilterButton { get { return mFilterButton; } }
            internal MenuItem RenameMenuItem { get { return mRenameMenuItem; } }
            internal MenuItem DeleteMenuItem { get { return mDeleteMenuItem; } }

            internal TextBox EditFilterTextBox { get { return mEditFilterTextBox; } }
            internal Button SaveButton { get { return mSaveButton; } }
            internal Button CancelButton { get { return mCancelButton; } }

            internal SavedFilterItem(ISavedFiltersOperations operations)
            {
                mOperations = operations;
                BuildComponents();
            }

            /// <summary>
            /// A context that is not a filter, such as null, detaches the handlers. mAreEventsSet
            /// keeps a recycled row from subscribing twice, and mFilterObject is replaced so that
            /// later clicks act on the new filter.
            /// </summary>
            protected override void OnDataContextChanged(EventArgs e)
            {
                base.OnDataContextChanged(e);

                if (DataContext is not TFilter filter)
                {
                    UnsetEvents();
                    return;
                }

                if (!mAreEventsSet)
                {
                    SetEvents();
                }

                mFilterObject = filter;

                // The button text is built only here, from the filter's FilterName at the moment
                // the context arrives.
                mFilterButton.Content = BuildButtonContent(filter.FilterName);
            }

            TextBlock BuildButtonContent(string filterName)
            {
                TextBlock result = TextBlocks.CreateTextBlockAutoTooltip();

                result.Text = filterName;
                // Character ellipsis cuts a long name to the button's width instead of widening
                // the row.
                result.TextTrimming = TextTrimming.CharacterEllipsis;
                return result;
            }

            /// <summary>
            /// Public so the panel's container-clearing handler can call it. Each call detaches all
            /// seven handlers and clears mAreEventsSet, so the next filter context attaches them
            /// again.
            /// </summary>
            public void UnsetEvents()
            {
                mAreEventsSet = false;

                EventExceptionsCatcher.UnsetClickEvent(
                    mFilterButton, FilterButton_Click, mEventsTranslator);
                EventExceptionsCatcher.UnsetClickEvent(
                    mRenameMenuItem, RenameButton_Click, mEventsTranslator);
                EventExceptionsCatcher.UnsetClickEvent(
                    mDeleteMenuItem, DeleteButton_Click, mEventsTranslator);
                EventExceptionsCatcher.UnsetKeyDownEvent(
                    mEditFilterTextBox, EditFilterTextBox_KeyDown, mEventsTranslator);
                EventExceptionsCatcher.UnsetTextChangedEvent(
                    mEditFilterTextBox, EditFilterTextBox_TextChanged, mEventsTranslator);
                EventExceptionsCatcher.UnsetClickEvent(
                    mSaveButton, SaveButton_Click, mEventsTranslator);
                EventExceptionsCatcher.UnsetClickEvent(
                    mCancelButton, CancelButton_Click, mEventsTranslator);
            }

            /// <summary>
            /// Mirrors UnsetEvents one for one, with the same handlers and translator; the flag is
            /// set only after every handler is attached.
            /// </summary>
            void SetEvents()
            {
                EventExceptionsCatcher.SetClickEvent(
                    mFilterButton, FilterButton_Click, mEventsTranslator);
                EventExceptionsCatcher.SetClickEvent(
                    mRenameMenuItem, RenameButton_Click, mEventsTranslator);
                EventExceptionsCatcher.SetClickEvent(
                    mDeleteMenuItem, DeleteButton_Click, mEventsTranslator);
                EventExceptionsCatcher.SetKeyDownEvent(
                    mEditFilterTextBox, EditFilterTextBox_KeyDown, mEventsTranslator);
                EventExceptionsCatcher.SetTextChangedEvent(
                    mEditFilterTextBox, EditFilterTextBox_TextChanged, mEventsTranslator);
                EventExceptionsCatcher.SetClickEvent(
                    mSaveButton, SaveButton_Click, mEventsTranslator);
                EventExceptionsCatcher.SetClickEvent(
                    mCancelButton, CancelButton_Click, mEventsTranslator);

                mAreEventsSet = true;
            }

            void EditFilterTextBox_KeyDown(object sender, KeyEventArgs e)
            {
                // Enter with a non-empty box renames and leaves edit mode. Enter on an empty box
                // is left unhandled, which matches the Save button being hidden while the text is
                // empty. Escape leaves edit mode without renaming.
                if (e.Key == Key.Enter
                    && !string.IsNullOrEmpty(mEditFilterTextBox.Text))
                {
                    e.Handled = true;
                    RenameFilter();
                }

                if (e.Key != Key.Escape)
                    return;

                e.Handled = true;
                ExitEditMode();
            }

            void SaveButton_Click(object sender, RoutedEventArgs e)
            {
                RenameFilter();
            }

            void CancelButton_Click(object sender, RoutedEventArgs e)
            {
                ExitEditMode();
            }

            void RenameFilter()
            {
                // Passes the typed text unchanged to the owner, which decides what a rename does
                // to the stored filters; the row then returns to its normal layout.
                mOperations.RenameFilter(mFilterObject, mEditFilterTextBox.Text);
                ExitEditMode();
            }

            void EditFilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
            {
                // Hides Save while the box is empty, so an empty name cannot be submitted by a
                // click.
                mSaveButton.IsVisible = !string.IsNullOrEmpty(mEditFilterTextBox.Text);
            }

            void FilterButton_Click(object sender, RoutedEventArgs e)
            {
                mOperations.ApplyFilter(mFilterObject);
            }

            void RenameButton_Click(object sender, RoutedEventArgs e)
            {
                EnterEditMode();
            }

            /// <summary>
            /// Replaces the whole row with the text box, filled with the current name and fully
            /// selected so that typing replaces it. The flag tells ExitEditMode there is a layout
            /// to restore, and focus is requested without awaiting the task.
            /// </summary>
            void EnterEditMode()
            {
                mIsInEditMode = true;

                Children.Clear();

                mEditFilterTextBox.Text = mFilterObject.FilterName;
                mEditFilterTextBox.SelectAll();

                this.AddChildren(
                    null,
                    null,
                    mEditFilterTextBox,
                    null,
                    null);

                mEditFilterTextBox.FocusAsync();
            }

            void ExitEditMode()
            {
                // Returning early when not editing keeps a stray Escape or Cancel from rebuilding
                // a row that is already in its normal layout.
                if (!mIsInEditMode)
                    return;

                mIsInEditMode = false;

                Children.Clear();

                // Restores the same two children, in the same positions, that BuildComponents
                // first added.
                this.AddChildren(
                    null,
                    null,
                    mFilterButton,
                    mOptionsButtonPanel,
                    null);
            }

            void DeleteButton_Click(object sender, RoutedEventArgs e)
            {
                mOperations.DeleteFilter(mFilterObject);
            }

            protected override void OnPointerEntered(PointerEventArgs e)
            {
                base.OnPointerEntered(e);
                // The transparent background set in BuildComponents makes empty parts of the row
                // hit-testable, so entering anywhere on the row shows the options button.
                mOptionsButton.IsVisible = true;
            }

            protected override void OnPointerExited(PointerEventArgs e)
            {
                base.OnPointerExited(e);
                mOptionsButton.IsVisible = false;
            }

            void BuildComponents()
            {
                Background = Brushes.Transparent;

                mFilterButton = BuildSavedFilterButton.Build();

                mOptionsButton = Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.TitleMenu),
                    null);
                mOptionsButton.Cursor = Cursors.Hand;
                mOptionsButton.IsVisible = false;

                mEditFilterTextBox = TextBoxes.CreateTextBox();
                // The text box copies the button's font size, padding and minimum height, so the
                // row keeps its height when it switches into edit mode.
                mEditFilterTextBox.FontSize = mFilterButton.FontSize;
                mEditFilterTextBox.Padding = mFilterButton.Padding;
                mEditFilterTextBox.MinHeight = mFilterButton.MinHeight;

                mSaveButton = Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.ButtonOk),
                    null);
                mSaveButton.Padding = new Thickness(4);
                mSaveButton.MinHeight = 0;
                mSaveButton.Cursor = Cursors.Hand;

                mCancelButton = Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.ButtonCancel),
                    null);
                mCancelButton.Padding = new Thickness(4);
                mCancelButton.MinHeight = 0;
                mCancelButton.Cursor = Cursors.Hand;

                StackPanel rightButtonsPanel = new StackPanel();
                rightButtonsPanel.Margin = new Thickness(0, 0, 2, 0);
                rightButtonsPanel.Orientation = Orientation.Horizontal;

                rightButtonsPanel.Children.Add(mSaveButton);
                rightButtonsPanel.Children.Add(mCancelButton);

                // Save and Cancel sit inside the right edge of the text box, so in edit mode the
                // text box is the row's only child.
                mEditFilterTextBox.InnerRightContent = rightButtonsPanel;

                mOptionsButtonPanel = new Panel();
                // The minimum width keeps room for the options button while it is hidden, so the
                // filter button does not change width as the pointer comes and goes.
                mOptionsButtonPanel.MinWidth = 20;

                mOptionsButtonPanel.Children.Add(mOptionsButton);

                mRenameMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(PlasticLocalization.Name.RenameSavedViewFilter));
                mDeleteMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteSavedViewFilter));

                // The flyout opens from the options button; its rename and delete items get their
                // click handlers in SetEvents, not here.
                mOptionsButton.Flyout = MenuBuilder.BuildMenuFlyout(
                    mRenameMenuItem,
                    mDeleteMenuItem);

                this.AddChildren(
                    null,
                    null,
                    mFilterButton,
                    mOptionsButtonPanel,
                    null);
            }

            volatile bool mIsInEditMode = false;
            bool mAreEventsSet = false;
            Button mOptionsButton;
            Panel mOptionsButtonPanel;
            Button mFilterButton;
            TextBox mEditFilterTextBox;
            Button mSaveButton;
            Button mCancelButton;
            MenuItem mRenameMenuItem;
            MenuItem mDeleteMenuItem;
            /// <summary>
            /// The filter that every handler acts on; it changes with each new data context.
            /// </summary>
            TFilter mFilterObject;
            readonly ISavedFiltersOperations mOperations;
            /// <summary>
            /// One translator per row, used for every set and matching unset call on that row.
            /// </summary>
            readonly ProtectedEventsTranslator mEventsTranslator =
                new ProtectedEventsTranslator();
        }

        /// <summary>
        /// Implemented by the panel's owner. A filter button click applies the filter, edit mode
        /// renames it with the typed text, and the Delete menu item deletes it. Nothing in this
        /// panel calls Append or Remove in response to these calls.
        /// </summary>
        internal interface ISavedFiltersOperations
        {
            void ApplyFilter(TFilter filter);
            void RenameFilter(TFilter filter, string newName);
            void DeleteFilter(TFilter filter);
        }

        ScrollViewer mScrollViewer;
        ItemsControl mSavedFiltersList;
        SavedFiltersEmptyStatePanel mSavedFiltersEmptyStatePanel;
        /// <summary>
        /// The panel's own translator, used to attach and detach the container-clearing handler.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator =
                new ProtectedEventsTranslator();
    }
}
