/*
 * Shows a date filter as a button whose flyout hosts a DateFilterPopup, and keeps the button's
 * label and tooltip in step with the filter held by an IFilterConfig. The constructor builds the
 * button, flyout and popup, and passes this panel to the popup as both its closer and its
 * name-change listener, so the popup can call back to hide the flyout and retitle the button.
 * Label and tooltip are read back from the config after loading, after closing and after a clear.
 * Dispose detaches the clear handler and disposes the popup.
 */
using System;

using Avalonia.Controls;

using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Date
{
    /// <summary>
    /// Implements the two popup callback interfaces explicitly, so their members are reachable only
    /// through those interface types.
    /// </summary>
    internal class DateFilterButtonPanel : Panel, DateFilterPopup.IPopupCloser, DateFilterPopup.IFilterNameChangeListener
    {
        internal AppUiFramework.Controls.FilterButton FilterButton { get { return mFilterButton; } }
        internal DateFilterPopup FilterPopup { get { return mFilterPopup; } }

        internal Flyout FilterFlyout { get { return mFilterFlyout; } }

        /// <summary>
        /// The config and view are stored first because the clear-click handler wired in
        /// BuildComponents reads both fields when it runs.
        /// </summary>
        internal DateFilterButtonPanel(
            RepositorySpec repSpec,
            FiltersPanel.IFilterableView filterableView,
            IFilterConfig<Codice.Client.BaseCommands.LayoutFilters.DateFilter> config,
            string buttonName,
            bool allowClearFilter)
        {
            mConfig = config;
            mFilterableView = filterableView;

            BuildComponents(repSpec, filterableView, config, buttonName, allowClearFilter);
        }

        internal void SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            // Hands the workspace configuration to the config object; with DateFilterConfig, no
            // current filter can be read and all writes are ignored until this is called.
            mConfig.SetWorkspaceUIConfiguration(config);
        }

        internal void LoadFilters()
        {
            // The popup loads first; the label then shows the filter's name or time type and the
            // tooltip its date range, both taken from the current filter.
            mFilterPopup.LoadFilters();

            mFilterButton.FilterText = GetFilterText(mConfig.GetCurrentFilter());
            mFilterButton.FilterTooltipText = GetEffectiveFilterText(mConfig.GetCurrentFilter());
        }

        internal void Dispose()
        {
            // Removes the handler with the same translator it was registered with in
            // BuildComponents, so the button stops calling back into this panel.
            EventExceptionsCatcher.UnsetClearFilterClickEvent(
                mFilterButton,
                FilterButton_OnClearFilterClick,
                mEventsTranslator);

            mFilterPopup.Dispose();
        }

        void DateFilterPopup.IPopupCloser.Close()
        {
            // The popup may have applied or changed a filter before asking to close, so the label
            // and tooltip are re-read from the config after hiding.
            mFilterFlyout.Hide();

            mFilterButton.FilterText = GetFilterText(mConfig.GetCurrentFilter());
            mFilterButton.FilterTooltipText = GetEffectiveFilterText(mConfig.GetCurrentFilter());
        }

        void DateFilterPopup.IFilterNameChangeListener.OnFilterNameChanged(string newName)
        {
            // Only the label changes here; the tooltip keeps showing the date range.
            mFilterButton.FilterText = newName;
        }

        void FilterButton_OnClearFilterClick(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The previous filter is kept so it can be put back if the view does not accept the
            // change.
            var lastFilter = mConfig.GetCurrentFilter();

            mConfig.SetCurrentFilter(null);

            // If applying the null filter fails, the config gets the old filter back and the
            // button text is left as it was; otherwise both texts are refreshed, which gives an
            // empty label and tooltip for a null filter.
            if (!mFilterableView.ApplyDateFilter(lastFilter, null))
            {
                mConfig.SetCurrentFilter(lastFilter);
                return;
            }

            mFilterButton.FilterText = GetFilterText(mConfig.GetCurrentFilter());
            mFilterButton.FilterTooltipText = GetEffectiveFilterText(mConfig.GetCurrentFilter());
        }

        string GetFilterText(Codice.Client.BaseCommands.LayoutFilters.DateFilter dateFilter)
        {
            // No filter means an empty label.
            if (dateFilter == null)
            {
                return string.Empty;
            }

            // A name given to the filter takes precedence over its time type.
            if (!string.IsNullOrEmpty(dateFilter.FilterName))
            {
                return dateFilter.FilterName;
            }

            // A filter with no name is labelled by its time type; a Specific or Custom filter shows
            // its date range, and an unknown type throws rather than leaving the button blank.
            switch(dateFilter.SinceTimeType)
            {
                case Codice.Client.BaseCommands.LayoutFilters.SinceTimeType.Today:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.FilterToday);
                case Codice.Client.BaseCommands.LayoutFilters.SinceTimeType.Week:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.FilterThisWeek);
                case Codice.Client.BaseCommands.LayoutFilters.SinceTimeType.FifteenDays:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.Last15Days);
                case Codice.Client.BaseCommands.LayoutFilters.SinceTimeType.Month:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.FilterThisMonth);
                case Codice.Client.BaseCommands.LayoutFilters.SinceTimeType.ThreeMonths:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.Last3Months);
                case Codice.Client.BaseCommands.LayoutFilters.SinceTimeType.Year:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.FilterThisYear);
                case Codice.Client.BaseCommands.LayoutFilters.SinceTimeType.Specific:
                case Codice.Client.BaseCommands.LayoutFilters.SinceTimeType.Custom:
                    return GetEffectiveFilterText(dateFilter);
                default:
                    throw new ArgumentOutOfRangeException("SinceTimeType", dateFilter.SinceTimeType, null);
            }
        }

        static string GetEffectiveFilterText(Codice.Client.BaseCommands.LayoutFilters.DateFilter dateFilter)
        {
            // A null filter gives an empty tooltip.
            if (dateFilter == null)
            {
                return string.Empty;
            }

            // Dates use the current culture's short format. With no end date the text is just the
            // start date; otherwise it is the start date, a spaced dash, and the end date.
            return dateFilter.StartDate.ToShortDateString() + (dateFilter.EndDateEnabled ? 
                " - " + dateFilter.EndDate.ToShortDateString() : "");
        }

        void BuildComponents(
            RepositorySpec repSpec,
            FiltersPanel.IFilterableView filterableView,
            IFilterConfig<Codice.Client.BaseCommands.LayoutFilters.DateFilter> config,
            string buttonName,
            bool allowClearFilter)
        {
            // The width cap limits how wide a long filter name or date range can make the button.
            mFilterButton = new AppUiFramework.Controls.FilterButton()
            {
                Title = buttonName,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                AllowClearFilter = allowClearFilter,
                MaxWidth = 275
            };

            EventExceptionsCatcher.SetClearFilterClickEvent(
                mFilterButton,
                FilterButton_OnClearFilterClick,
                mEventsTranslator);

            // The panel passes itself twice, as popup closer and as filter-name listener, so the
            // popup's close and rename calls land in the explicit interface methods above.
            mFilterPopup = new DateFilterPopup(repSpec, filterableView, this, this, config);

            mFilterFlyout = new Flyout();
            mFilterFlyout.Content = mFilterPopup;
            mFilterFlyout.Placement = Avalonia.Controls.PlacementMode.BottomEdgeAlignedLeft;
            // Assigning the button's Flyout lets the button open the popup; only the button is
            // added as a child, and the popup lives inside the flyout.
            mFilterButton.Flyout = mFilterFlyout;

            Children.Add(mFilterButton);
        }

        AppUiFramework.Controls.FilterButton mFilterButton;

        DateFilterPopup mFilterPopup;
        Flyout mFilterFlyout;

        readonly FiltersPanel.IFilterableView mFilterableView;
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
        readonly IFilterConfig<Codice.Client.BaseCommands.LayoutFilters.DateFilter> mConfig;
    }
}
