/*
 * Builds a popup where the user picks which list items filter a view. The left column holds a
 * "current" filter button, an optional "empty" filter button and the saved-filters panel. The
 * right column holds a text entry, a selectable FilterList and Save, Reset and optional Apply
 * buttons. FilterList calls back through IFilterPopup to refresh the buttons and, when there is no
 * Apply button, to apply the selection at once. Every apply path stores the filter as current in
 * the config, asks the filterable view to reapply and updates the filter button's text. After
 * construction, LoadFilters restores state, SetData feeds models and Dispose detaches the click
 * handlers.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Avalonia.Controls.ApplicationLifetimes;

using AppUiFramework;
using AppUiFramework.Exceptions;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.List
{
    /// <summary>
    /// Acts as the IFilterPopup that FilterList calls back into and as the ISavedFiltersOperations
    /// that SavedFiltersPanel calls back into.
    /// </summary>
    internal class ListFilterPopup<TModel, TFilter> : DockPanel, FilterList<TModel, TFilter>.IFilterPopup,
        SavedFiltersPanel<TFilter>.ISavedFiltersOperations
        where TModel : IListFilterModel<TModel>
        where TFilter : IListFilter<TModel>
    {
        /// <summary>
        /// ApplyFilter passes each applied filter to UpdateText, and one-shot actions (built-in
        /// buttons, saved filters, Apply) call ClosePopup afterwards.
        /// </summary>
        internal interface IFilterButton
        {
            void UpdateText(TFilter filter);
            void ClosePopup();
        }

        /// <summary>
        /// Notified only when the filter being renamed equals the config's current filter.
        /// </summary>
        internal interface IFilterNameChangeListener
        {
            void OnFilterNameChanged(string newName);
        }

        /// <summary>
        /// Supplies filter construction and the feature names that each click handler passes to
        /// TrackFeatureUseEvent.For, together with the repository spec, before it does its work.
        /// </summary>
        public interface IListFilterOperations
        {
            /// <summary>
            /// Called with an empty list by the empty-model button, with a single model by the
            /// current-model button, and with the selected subset and a generated name elsewhere.
            /// </summary>
            TFilter CreateFilter(IEnumerable<TModel> models, string filterName);
            string ApplyButtonFeature { get; }
            string SaveCurrentFilterFeature { get; }
            string ResetButtonFeature { get; }
            string FilterByCurrentModelButtonFeature { get; }
            string FilterByEmptyModelButtonFeature { get; }
            string ApplySavedFilterButtonFeature { get; }
            string RenameSavedFilterButtonFeature { get; }
            string DeleteSavedFilterButtonFeature { get; }
        }

        internal FilterList<TModel, TFilter> FilterList { get { return mFilterList; } }
        internal Button ApplyButton { get { return mApplyButton; } }
        internal Button FilterCurrentObjectButton { get { return mFilterCurrentObjectButton; } }

        /// <summary>
        /// The same translator instance is passed to every SetClickEvent and to the matching
        /// UnsetClickEvent in Dispose.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new();

        /// <summary>
        /// The three reference arguments are stored before BuildComponents runs. Click handlers and
        /// FilterList callbacks read these fields later, so they must already be set when the
        /// controls are built.
        /// </summary>
        internal ListFilterPopup(
            RepositorySpec repSpec,
            string currentModelButtonText,
            string currentModelButtonTooltip,
            string emptyModelButtonText,
            string emptyModelButtonTooltip,
            FiltersPanel.IFilterableView filterableView,
            IFilterButton filterButton,
            IFilterNameChangeListener filterNameChangeListener,
            IListFilterOperations listFilterOperations,
            IFilterConfig<TFilter> config,
            bool applyOnSelectionChanged)
        {
            mRepSpec = repSpec;
            mCurrentModelButtonText = currentModelButtonText;
            mEmptyModelButtonText = emptyModelButtonText;
            mFilterableView = filterableView;
            mFilterButton = filterButton;
            mFilterNameChangeListener = filterNameChangeListener;
            mListFilterOperations = listFilterOperations;
            mConfig = config;

            // The out arguments write straight into the readonly fields. mFilterEmptyObjectButton
            // and mApplyButton stay null when their buttons are not built.
            BuildComponents(
                currentModelButtonText,
                currentModelButtonTooltip,
                emptyModelButtonText,
                emptyModelButtonTooltip,
                applyOnSelectionChanged,
                out mFilterCurrentObjectButton,
                out mFilterEmptyObjectButton,
                out mSavedFiltersPanel,
                out mFilterList,
                out mFilterEntry,
                out mSaveCurrentFilterButton,
                out mResetFilterButton,
                out mApplyButton);
        }

        internal void LoadFilters()
        {
            // The saved list is filled from config first, then the list selection is restored from
            // the config's current filter.
            mSavedFiltersPanel.LoadConfiguration(mConfig.GetSavedFilters());
            mFilterList.SetFilter(mConfig.GetCurrentFilter());
        }

        internal void ResetFilterList()
        {
            mFilterList.Reset();
        }

        internal void SetData(List<TModel> models, TModel current)
        {
            // The stored current model is what the current-model button later filters by; it is
            // set before the list is refreshed.
            mCurrentModel = current;
            mFilterList.SetData(models);
            mFilterList.UpdateCurrent(current);
        }

        internal void UpdateCurrentModel(TModel current)
        {
            mCurrentModel = current;
            mFilterList.UpdateCurrent(current);
        }

        internal void FocusFilterTextBox()
        {
            mFilterEntry.SetFocus();
        }

        /// <summary>
        /// The empty-model and Apply buttons exist only in some configurations, so their handlers
        /// are detached behind null checks.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(mFilterCurrentObjectButton,
                FilterCurrentModel_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mSaveCurrentFilterButton,
                SaveCurrentFilterButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mResetFilterButton,
                ResetFilterButton_Click, mEventsTranslator);

            mSavedFiltersPanel.Dispose();

            mFilterEntry.Dispose();

            if (mFilterEmptyObjectButton != null)
            {
                EventExceptionsCatcher.UnsetClickEvent(mFilterEmptyObjectButton,
                    FilterEmptyModel_Click, mEventsTranslator);
            }

            if (mApplyButton != null)
            {
                EventExceptionsCatcher.UnsetClickEvent(mApplyButton,
                    ApplyButton_Click, mEventsTranslator);
            }
        }

        /// <summary>
        /// Save is enabled only for a proper, non-empty subset. For example, 3 of 5 selected
        /// enables it, while 5 of 5 (no filter) or 0 disables it. Apply is enabled for any non-zero
        /// selection, including all items.
        /// </summary>
        void FilterList<TModel, TFilter>.IFilterPopup.UpdateButtonsEnabled(TFilter filter)
        {
            int selectedCount = mFilterList.GetSelected().Count();
            bool isLessThanTotalModel = selectedCount < mFilterList.GetCount();

            mSaveCurrentFilterButton.IsEnabled = isLessThanTotalModel && selectedCount > 0;

            if (mApplyButton != null)
            {
                mApplyButton.IsEnabled = (selectedCount > 0);
            }
        }

        void FilterList<TModel, TFilter>.IFilterPopup.ApplyFilterFromSelectedModels()
        {
            // With an Apply button present, selection changes only update buttons; the filter
            // waits for ApplyButton_Click.
            if (mApplyButton != null)
            {
                // if the OK button is enabled, the user should click it to update the filter
                return;
            }

            // An empty selection is ignored, so the previously applied filter stays in effect.
            if (mFilterList.GetSelected().Count() == 0)
            {
                return;
            }

            // Selecting every item yields default(TFilter), which is then applied as the current
            // filter.
            TFilter currentFilter = GetFilterFromSelectedModels(
                mFilterList.GetSelected(),
                mFilterList.GetCount());

            ApplyFilter(currentFilter);
        }

        /// <summary>
        /// Selects the saved filter's items in the list, applies it and closes the popup.
        /// </summary>
        void SavedFiltersPanel<TFilter>.ISavedFiltersOperations.ApplyFilter(TFilter filter)
        {
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.ApplySavedFilterButtonFeature);

            mFilterList.SetFilter(filter);
            ApplyFilter(filter);
            mFilterButton.ClosePopup();
        }

        void SavedFiltersPanel<TFilter>.ISavedFiltersOperations.RenameFilter(TFilter filter, string newName)
        {
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.RenameSavedFilterButtonFeature);

            // As in the date popup: the check runs before the rename, and renaming the current
            // filter renames the button too.
            if (filter.Equals(mConfig.GetCurrentFilter()))
            {
                mConfig.RenameCurrentFilter(newName);
                mFilterNameChangeListener.OnFilterNameChanged(newName);
            }

            // The saved entry is renamed whether or not it was the current filter.
            mConfig.RenameSavedFilter(filter, newName);

            // The panel is reloaded from config as a whole rather than patched entry by entry.
            mSavedFiltersPanel.LoadConfiguration(mConfig.GetSavedFilters());
        }

        /// <summary>
        /// Removes the filter from config and from the panel only; the current filter and the view
        /// are left unchanged even if they match the deleted one.
        /// </summary>
        void SavedFiltersPanel<TFilter>.ISavedFiltersOperations.DeleteFilter(TFilter filter)
        {
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.DeleteSavedFilterButtonFeature);

            mConfig.RemoveSavedFilter(filter);
            mSavedFiltersPanel.Remove(filter);
        }

        void FilterCurrentModel_Click(object sender, RoutedEventArgs e)
        {
            // The usage event is tracked even when the click does nothing because no current model
            // is set.
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.FilterByCurrentModelButtonFeature);

            if (mCurrentModel == null)
            {
                return;
            }

            // The filter contains just the current model and takes the button's own text as its
            // name.
            TFilter filter = mListFilterOperations.CreateFilter(
                new List<TModel>() { mCurrentModel },
                mCurrentModelButtonText);

            mFilterList.SetFilter(filter);
            ApplyFilter(filter);
            mFilterButton.ClosePopup();
        }

        void FilterEmptyModel_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.FilterByEmptyModelButtonFeature);

            // A filter over no models, named with the empty-model button's text.
            TFilter filter = mListFilterOperations.CreateFilter(
                new List<TModel>(),
                mEmptyModelButtonText);

            mFilterList.SetFilter(filter);
            ApplyFilter(filter);
            mFilterButton.ClosePopup();
        }

        void SaveCurrentFilterButton_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.SaveCurrentFilterFeature);

            TFilter savedFilter = GetFilterFromSelectedModels(
                mFilterList.GetSelected(), mFilterList.GetCount());

            // GetFilterFromSelectedModels returns default when every item is selected; in that
            // case nothing is saved.
            if (savedFilter == null)
            {
                return;
            }

            mConfig.SaveFilter(savedFilter);
            mSavedFiltersPanel.Append(savedFilter);
        }

        /// <summary>
        /// Only clears the list's state; it does not change the config, the view or the button
        /// text.
        /// </summary>
        void ResetFilterButton_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.ResetButtonFeature);

            mFilterList.Reset();
        }

        void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.ApplyButtonFeature);

            // With all items selected this is default(TFilter), so applying it sets the current
            // filter to default.
            TFilter filter = GetFilterFromSelectedModels(
                mFilterList.GetSelected(), mFilterList.GetCount());

            ApplyFilter(filter);
            mFilterButton.ClosePopup();
        }

        /// <summary>
        /// Shared by all apply paths: store in config, tell the view to reapply, then refresh the
        /// button text with the same filter value.
        /// </summary>
        void ApplyFilter(TFilter filter)
        {
            mConfig.SetCurrentFilter(filter);
            mFilterableView.ApplyFilter();
            mFilterButton.UpdateText(filter);
        }

        /// <summary>
        /// Equal counts mean the selection covers the whole list and returns default(TFilter). For
        /// example, 4 of 4 selected returns default, while 2 of 4 creates a filter named by
        /// GenerateFilterName.
        /// </summary>
        TFilter GetFilterFromSelectedModels(IEnumerable<TModel> selectedModels, int count)
        {
            if (selectedModels.Count() == count)
            {
                return default(TFilter);
            }

            return mListFilterOperations.CreateFilter(
                selectedModels, GenerateFilterName(selectedModels));
        }

        /// <summary>
        /// Examples: no models gives an empty string, a single model "main" gives "main", and
        /// models "main", "dev", "qa" give "main +2". The sequence is enumerated once per
        /// Count/First call.
        /// </summary>
        static string GenerateFilterName(IEnumerable<TModel> models)
        {
            if (models.Count() == 0)
            {
                return string.Empty;
            }

            if (models.Count() == 1)
            {
                return models.First().DisplayName;
            }

            return models.First().DisplayName + " +" +
                (models.Count() - 1);
        }

        /// <summary>
        /// Sets the popup's fixed 550 by 403 size, then places the left filters column and a
        /// vertical separator together, with the content panel as the remaining child.
        /// </summary>
        void BuildComponents(
            string currentModelButtonText,
            string currentModelButtonTooltip,
            string emptyModelButtonText,
            string emptyModelButtonTooltip,
            bool applyOnSelectionChanged,
            out Button filterCurrentModelButton,
            out Button filterEmptyModelButton,
            out SavedFiltersPanel<TFilter> savedFiltersPanel,
            out FilterList<TModel, TFilter> filterList,
            out FilterEntry filterEntry,
            out Button saveCurrentFilterButton,
            out Button resetFilterButton,
            out Button applyButton)
        {
            Width = DIALOG_WIDTH;
            Height = DIALOG_HEIGHT;

            Panel leftPanel = BuildFiltersPanel(
                currentModelButtonText,
                currentModelButtonTooltip,
                emptyModelButtonText,
                emptyModelButtonTooltip,
                out filterCurrentModelButton,
                out filterEmptyModelButton,
                out savedFiltersPanel);

            Panel verticalSeparator = ControlBuilder.Separators.CreateVerticalSeparator();
            
            Panel rightPanel = BuildContentPanel(
                applyOnSelectionChanged,
                out filterList,
                out filterEntry,
                out saveCurrentFilterButton,
                out resetFilterButton,
                out applyButton);

            this.AddChildren(null, new[] { leftPanel, verticalSeparator }, rightPanel, null, null);
        }

        Panel BuildFiltersPanel(
            string currentModelButtonText,
            string currentModelButtonTooltip,
            string emptyModelButtonText,
            string emptyModelButtonTooltip,
            out Button filterCurrentModelButton,
            out Button filterEmptyModelButton,
            out SavedFiltersPanel<TFilter> savedFiltersPanel)
        {
            Panel builtInFiltersPanel = BuildBuiltInFiltersPanel(
                currentModelButtonText,
                currentModelButtonTooltip,
                emptyModelButtonText,
                emptyModelButtonTooltip,
                out filterCurrentModelButton,
                out filterEmptyModelButton);

            Panel savedFiltersContainer = BuildSavedFiltersPanel(
                out savedFiltersPanel);

            DockPanel panel = new();
            // The left column has a fixed width of 175.
            panel.Width = 175;

            panel.AddChildren(
                builtInFiltersPanel,
                null,
                savedFiltersContainer);
            
            return panel;
        }

        Panel BuildBuiltInFiltersPanel(
            string currentModelButtonText,
            string currentModelButtonTooltip,
            string emptyModelButtonText,
            string emptyModelButtonTooltip,
            out Button filterCurrentModelButton,
            out Button filterEmptyModelButton)
        {
            StackPanel panel = new();
            panel.Margin = new Thickness(10, 10, 5, 5);

            // The current-model button is always built; only the empty-model button is optional.
            filterCurrentModelButton = BuildBuiltInFilterButton.Build(currentModelButtonText);

            ToolTip.SetTip(filterCurrentModelButton, currentModelButtonTooltip);
            EventExceptionsCatcher.SetClickEvent(
                    filterCurrentModelButton, FilterCurrentModel_Click, mEventsTranslator);

            panel.Children.Add(filterCurrentModelButton);

            // A null or empty label means no empty-model button: the out value is null and Dispose
            // skips its handler.
            if (string.IsNullOrEmpty(emptyModelButtonText))
            {
                filterEmptyModelButton = null;
                return panel;
            }

            filterEmptyModelButton = BuildBuiltInFilterButton.Build(emptyModelButtonText);

            ToolTip.SetTip(filterEmptyModelButton, emptyModelButtonTooltip);
            EventExceptionsCatcher.SetClickEvent(
                    filterEmptyModelButton, FilterEmptyModel_Click, mEventsTranslator);

            panel.Children.Add(filterEmptyModelButton);

            return panel;
        }

        Panel BuildSavedFiltersPanel(out SavedFiltersPanel<TFilter> savedFiltersPanel)
        {
            DockPanel panel = new();
            panel.Margin = new Thickness(10, 5, 5, 5);

            TextBlock titleTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            titleTextBlock.Text = PlasticLocalization.GetString(PlasticLocalization.Name.MyFilters);
            titleTextBlock.FontWeight = Avalonia.Media.FontWeight.Bold;
            titleTextBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultBottom;

            // Passing this routes apply, rename and delete actions from the saved panel back to
            // the explicit interface methods above.
            savedFiltersPanel = new SavedFiltersPanel<TFilter>(this);

            panel.AddChildren(
                titleTextBlock,
                null,
                savedFiltersPanel);

            return panel;
        }

        Panel BuildContentPanel(
            bool applyOnSelectionChanged,
            out FilterList<TModel, TFilter> filterList,
            out FilterEntry filterEntry,
            out Button saveCurrentFilterButton,
            out Button resetFilterButton,
            out Button applyButton)
        {
            DockPanel panel = new();
            panel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;

            Panel filterModelPanel = BuildFilterListPanel(
                out filterList, out filterEntry);

            Panel horizontalSeparator = ControlBuilder.Separators.CreateHorizontalSeparator();

            Panel buttonsPanel = BuildButtonsPanel(
                applyOnSelectionChanged,
                out saveCurrentFilterButton,
                out resetFilterButton,
                out applyButton);

            // The buttons panel and its separator are passed as one group, separate from the list
            // panel.
            panel.AddChildren(null, null, filterModelPanel, null, new[] { buttonsPanel, horizontalSeparator });

            return panel;
        }

        Panel BuildFilterListPanel(
            out FilterList<TModel, TFilter> filterList,
            out FilterEntry filterEntry)
        {
            DockPanel panel = new();

            // The lambda reads the mFilterEntry field on each call rather than a local, and this
            // is passed as the IFilterPopup callback target.
            filterList = new(() => mFilterEntry.GetText(), this);

            // The entry receives the list it filters.
            filterEntry = new FilterEntry(filterList, this);
            filterEntry.EnableDynamicWidth();
            filterEntry.Margin = new Thickness(5, 0, 5, 5);

            panel.AddChildren(filterEntry, null, filterList);

            return panel;
        }

        Panel BuildButtonsPanel(
            bool applyOnSelectionChanged,
            out Button saveCurrentFilterButton,
            out Button resetFilterButton,
            out Button applyButton)
        {
            saveCurrentFilterButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveFilter));
            // Save starts disabled until UpdateButtonsEnabled sees a proper, non-empty subset
            // selected.
            saveCurrentFilterButton.IsEnabled = false;

            resetFilterButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ResetButton));

            EventExceptionsCatcher.SetClickEvent(
                saveCurrentFilterButton, SaveCurrentFilterButton_Click, mEventsTranslator);
            EventExceptionsCatcher.SetClickEvent(
                resetFilterButton, ResetFilterButton_Click, mEventsTranslator);

            DockPanel panel = new();
            panel.Margin = new Thickness(20, 10);

            // Apply-on-selection mode builds no Apply button; a null mApplyButton is what makes
            // ApplyFilterFromSelectedModels act on each change.
            if (applyOnSelectionChanged)
            {
                applyButton = null;
                panel.AddChildren(null, new[] { saveCurrentFilterButton }, null, new[] { resetFilterButton }, null);
                return panel;
            }

            applyButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyButton));
            applyButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            EventExceptionsCatcher.SetClickEvent(
                applyButton, ApplyButton_Click, mEventsTranslator);

            panel.AddChildren(null, new[] { saveCurrentFilterButton }, null, new[] { resetFilterButton, applyButton }, null);
            return panel;
        }

        const int DIALOG_WIDTH = 550;
        const int DIALOG_HEIGHT = 403;

        /// <summary>
        /// Set by SetData and UpdateCurrentModel. It stays at its default until then, which for a
        /// reference type makes FilterCurrentModel_Click return early.
        /// </summary>
        TModel mCurrentModel;

        readonly FilterList<TModel, TFilter> mFilterList;
        readonly FilterEntry mFilterEntry;
        readonly Button mSaveCurrentFilterButton;
        readonly Button mResetFilterButton;
        /// <summary>
        /// Null in apply-on-selection mode.
        /// </summary>
        readonly Button mApplyButton;
        readonly Button mFilterCurrentObjectButton;
        /// <summary>
        /// Null when no empty-model label was given.
        /// </summary>
        readonly Button mFilterEmptyObjectButton;
        readonly SavedFiltersPanel<TFilter> mSavedFiltersPanel;
        readonly RepositorySpec mRepSpec;
        readonly string mCurrentModelButtonText;
        readonly string mEmptyModelButtonText;
        readonly FiltersPanel.IFilterableView mFilterableView;
        readonly IFilterButton mFilterButton;
        readonly IFilterNameChangeListener mFilterNameChangeListener;
        readonly IListFilterOperations mListFilterOperations;
        readonly IFilterConfig<TFilter> mConfig;
    }
}
