/*
 * Shows a single filter button whose drop-down flyout hosts a list filter popup, and keeps the
 * button's caption in step with the popup. The constructor builds the button, popup and flyout
 * together. The panel passes itself to the popup as both its filter button and its name-change
 * listener, so the popup calls back here to retitle the button or to close the flyout. Clearing
 * the button empties the current filter, resets the popup's list and reapplies the view's filter.
 * Opening the flyout moves focus to the popup's text box. Dispose unhooks both handlers through
 * the same translator that hooked them, then disposes the popup.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using static PlasticAvalonia.WorkspaceWindow.Views.Filters.FiltersPanel;
using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.List
{
    internal class ListFilterButtonPanel<TModel, TFilter> : Panel,
        ListFilterPopup<TModel, TFilter>.IFilterButton,
        ListFilterPopup<TModel, TFilter>.IFilterNameChangeListener
        where TModel : IListFilterModel<TModel>
        where TFilter : IListFilter<TModel>
    {
        internal ListFilterPopup<TModel, TFilter> FilterPopup { get { return mFilterPopup; } }
        internal FilterButton FilterButton { get { return mFilterButton; } }
        internal Flyout FilterFlyout { get { return mFilterFlyout; } }

        internal ListFilterButtonPanel(
            string buttonTitle,
            string currentModelButtonText,
            string currentModelButtonTooltip,
            string emptyModelButtonText,
            string emptyModelButtonTooltip,
            RepositorySpec repSpec,
            IFilterableView filterableView,
            ListFilterPopup<TModel, TFilter>.IListFilterOperations listFilterOperations,
            IFilterConfig<TFilter> config,
            bool applyOnSelectionChanged)
        {
            // These two fields must be set before BuildComponents runs, because it hands
            // mFilterableView to the popup; moving them below the call would give the popup a null
            // view.
            mFilterableView = filterableView;
            mConfig = config;

            // Readonly fields can be filled through out arguments only from a constructor, which
            // is why BuildComponents returns them this way instead of assigning them itself.
            BuildComponents(
                buttonTitle,
                currentModelButtonText,
                currentModelButtonTooltip,
                emptyModelButtonText,
                emptyModelButtonTooltip,
                repSpec,
                listFilterOperations,
                config,
                applyOnSelectionChanged,
                out mFilterButton,
                out mFilterPopup,
                out mFilterFlyout);
        }

        /// <summary>
        /// The panel keeps no copy of the configuration; it only forwards it to the filter config
        /// it shares with the popup.
        /// </summary>
        internal void SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            mConfig.SetWorkspaceUIConfiguration(config);
        }

        /// <summary>
        /// Loads the popup's saved and current filters; the button shows the current one's name.
        /// </summary>
        internal void LoadFilters()
        {
            mFilterPopup.LoadFilters();

            ((ListFilterPopup<TModel, TFilter>.IFilterButton)this).UpdateText(mConfig.GetCurrentFilter());
        }

        internal void SetData(List<TModel> models, TModel currentModel)
        {
            mFilterPopup.SetData(models, currentModel);
        }

        /// <summary>
        /// Unhooking needs the same handler delegates and the same mEventsTranslator instance that
        /// BuildComponents used to hook them.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClearFilterClickEvent(
                mFilterButton,
                FilterButton_OnClearFilterClick,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetFlyoutOpenedEvent(
                mFilterFlyout,
                FilterFlyout_OnOpened,
                mEventsTranslator);

            mFilterPopup.Dispose();
        }

        void ListFilterPopup<TModel, TFilter>.IFilterButton.UpdateText(TFilter filter)
        {
            // A null filter, as after clearing, leaves the button with an empty caption instead of
            // a stale name.
            mFilterButton.FilterText = filter == null ? string.Empty : filter.FilterName;
        }

        void ListFilterPopup<TModel, TFilter>.IFilterButton.ClosePopup()
        {
            mFilterFlyout.Hide();
        }

        /// <summary>
        /// Called by the popup while a filter is renamed, so the caption follows the new name
        /// directly.
        /// </summary>
        void ListFilterPopup<TModel, TFilter>.IFilterNameChangeListener.OnFilterNameChanged(string newName)
        {
            mFilterButton.FilterText = newName;
        }

        void FilterButton_OnClearFilterClick(object sender, RoutedEventArgs e)
        {
            // default is null for reference filter types, marking that no filter is current;
            // ApplyFilter runs last, after both the config and the popup list are cleared.
            mConfig.SetCurrentFilter(default);

            mFilterPopup.ResetFilterList();

            mFilterableView.ApplyFilter();
        }

        void FilterFlyout_OnOpened(object sender, EventArgs e)
        {
            mFilterPopup.FocusFilterTextBox();
        }

        void BuildComponents(
            string buttonTitle,
            string currentModelButtonText,
            string currentModelButtonTooltip,
            string emptyModelButtonText,
            string emptyModelButtonTooltip,
            RepositorySpec repSpec,
            ListFilterPopup<TModel, TFilter>.IListFilterOperations listFilterOperations,
            IFilterConfig<TFilter> config,
            bool applyOnSelectionChanged,
            out FilterButton filterButton,
            out ListFilterPopup<TModel, TFilter> filterPopup,
            out Flyout filterFlyout)
        {
            // MaxWidth 275 caps how wide a long filter name can stretch the button.
            filterButton = new FilterButton
            {
                Title = buttonTitle,
                VerticalAlignment = VerticalAlignment.Center,
                MaxWidth = 275
            };

            EventExceptionsCatcher.SetClearFilterClickEvent(
                filterButton,
                FilterButton_OnClearFilterClick,
                mEventsTranslator);

            // this is passed twice: once as the popup's filter button and once as its name-change
            // listener.
            filterPopup = new ListFilterPopup<TModel, TFilter>(
                repSpec,
                currentModelButtonText,
                currentModelButtonTooltip,
                emptyModelButtonText,
                emptyModelButtonTooltip,
                mFilterableView,
                this,
                this,
                listFilterOperations,
                config,
                applyOnSelectionChanged);

            filterFlyout = new Flyout();
            filterFlyout.Content = filterPopup;
            filterFlyout.Placement = Avalonia.Controls.PlacementMode.BottomEdgeAlignedLeft;
            // Attaching the flyout to the button makes the button open it, so the popup is reached
            // only through this flyout.
            filterButton.Flyout = filterFlyout;

            EventExceptionsCatcher.SetFlyoutOpenedEvent(
                filterFlyout,
                FilterFlyout_OnOpened,
                mEventsTranslator);

            // Only the button becomes a child of the panel; the popup is shown as flyout content.
            Children.Add(filterButton);
        }

        readonly ListFilterPopup<TModel, TFilter> mFilterPopup;
        readonly FilterButton mFilterButton;
        readonly Flyout mFilterFlyout;
        readonly IFilterableView mFilterableView;
        readonly IFilterConfig<TFilter> mConfig;
        /// <summary>
        /// One translator instance is shared by every hook and unhook in this class, so it must
        /// live as long as the panel.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
