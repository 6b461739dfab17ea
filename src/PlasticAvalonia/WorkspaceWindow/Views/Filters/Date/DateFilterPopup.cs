/*
 * Shows a date-filter popup with three ways to filter a view: four preset buttons, a list of saved
 * filters, or a start date with an optional end date picked from linked text boxes and calendars.
 * Each text box and its calendar mirror each other, and two flags stop each side from writing back
 * to the other. Every way of applying a filter goes through ApplyFilter. ApplyFilter stores the
 * filter in the config, asks the filterable view to apply it, restores the previous filter if the
 * view returns false, and closes the popup. The constructor builds and wires the controls.
 * LoadFilters must then be called to fill them from the config, and Dispose unhooks every handler
 * the build methods hooked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;
using PlasticGui;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Date
{
    /// <summary>
    /// Serves as the popup's root panel and also as the operations object its SavedFiltersPanel
    /// calls back for applying, renaming and deleting saved filters.
    /// </summary>
    internal class DateFilterPopup
        : DockPanel,
        SavedFiltersPanel<DateFilter>.ISavedFiltersOperations
    {
        /// <summary>
        /// Only stores the collaborators and builds the controls. The calendars, text boxes and
        /// saved-filter list stay empty until LoadFilters runs.
        /// </summary>
        internal DateFilterPopup(
            RepositorySpec repSpec,
            FiltersPanel.IFilterableView filterableView,
            IPopupCloser popupCloser,
            IFilterNameChangeListener filterNameChangeListener,
            IFilterConfig<DateFilter> config)
        {
            mRepSpec = repSpec;
            mFilterableView = filterableView;
            mPopupCloser = popupCloser;
            mFilterNameChangeListener = filterNameChangeListener;
            mConfig = config;

            BuildComponents();
        }

        /// <summary>
        /// Loads the saved filters first, then the start calendar, then the mode and end calendar.
        /// For example, a current filter with EndDateEnabled true checks Date range, puts its
        /// EndDate on the end calendar and shows the end controls. With a null filter, both
        /// calendars get today and the since-date mode is chosen.
        /// </summary>
        internal void LoadFilters()
        {
            mSavedFiltersPanel.LoadConfiguration(mConfig.GetSavedFilters());

            DateFilter currentFilter = mConfig.GetCurrentFilter();

            // A null current filter falls back to DateTime.Today for the start calendar.
            SetDate(mInitialCalendar,
                currentFilter?.StartDate ?? DateTime.Today);

            // Only a filter that exists and has its end date enabled opens in range mode. The
            // early return keeps the since-date defaults below from overwriting it.
            if (currentFilter != null && currentFilter.EndDateEnabled)
            {
                mDateRangeRadioButton.IsChecked = true;
                SetDate(mEndCalendar, currentFilter.EndDate);

                ShowDateRangeControls();
                return;
            }

            // Save and Apply read mEndCalendar.SelectedDate even in since-date mode, so the end
            // calendar still gets today here.
            mSinceSpecifiedDateRadioButton.IsChecked = true;
            SetDate(mEndCalendar, DateTime.Today);

            HideDateRangeControls();
        }

        /// <summary>
        /// Each Unset call here matches one Set call in the build methods, using the same handler
        /// and the same mEventsTranslator instance. The saved filters panel is disposed last.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mOneWeekAgoButton,
                BuiltInFilterButton_Click,
                mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mFifteenDaysAgoButton,
                BuiltInFilterButton_Click,
                mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mOneMonthAgoButton,
                BuiltInFilterButton_Click,
                mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mThreeMonthsAgoButton,
                BuiltInFilterButton_Click,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                mSaveCurrentFilterButton,
                SaveCurrentFilterButton_Click,
                mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mApplyButton,
                ApplyButton_Click,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                mSinceSpecifiedDateRadioButton,
                SinceSpecifiedDateRadioButton_Click,
                mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mDateRangeRadioButton,
                DateRangeRadioButton_Click,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetTextChangedEvent(
                mInitialDateTextBox,
                InitialDateTextBox_TextChanged,
                mEventsTranslator);
            EventExceptionsCatcher.UnsetTextChangedEvent(
                mEndDateTextBox,
                EndDateTextBox_TextChanged,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetSelectedDatesChangedEvent(
                mInitialCalendar,
                InitialCalendar_SelectedDatesChanged,
                mEventsTranslator);
            EventExceptionsCatcher.UnsetSelectedDatesChangedEvent(
                mEndCalendar,
                EndCalendar_SelectedDatesChanged,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetGotFocusEvent(
                mEndDateTextBox,
                EndDateTextBox_GotFocus,
                mEventsTranslator);
            EventExceptionsCatcher.UnsetLostFocusEvent(
                mEndDateTextBox,
                EndDateTextBox_LostFocus,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetPointerEnteredEvent(
                mEndDateTextBox,
                EndDateTextBox_PointerEntered,
                mEventsTranslator);
            EventExceptionsCatcher.UnsetPointerExitedEvent(
                mEndDateTextBox,
                EndDateTextBox_PointerExited,
                mEventsTranslator);

            mSavedFiltersPanel.Dispose();
        }

        /// <summary>
        /// Only changes visibility. The chosen mode is read later from
        /// mDateRangeRadioButton.IsChecked when saving or applying.
        /// </summary>
        private void SinceSpecifiedDateRadioButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            HideDateRangeControls();
        }

        private void DateRangeRadioButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            ShowDateRangeControls();
        }

        /// <summary>
        /// Hides the end box and end calendar and gives the start box the Corner_6 radius.
        /// ShowDateRangeControls swaps it to Corner_8 and sets Corner_7 on the end box.
        /// </summary>
        void HideDateRangeControls()
        {
            mEndDateTextBox.IsVisible = false;
            mEndCalendar.IsVisible = false;

            mInitialDateTextBox.CornerRadius = ThemeCornerRadius.GetCornerRadius(
                ThemeCornerRadius.Name.Corner_6);
        }

        void ShowDateRangeControls()
        {
            mEndDateTextBox.IsVisible = true;
            mEndCalendar.IsVisible = true;

            mInitialDateTextBox.CornerRadius = ThemeCornerRadius.GetCornerRadius(
                ThemeCornerRadius.Name.Corner_8);
            mEndDateTextBox.CornerRadius = ThemeCornerRadius.GetCornerRadius(
                ThemeCornerRadius.Name.Corner_7);
        }

        /// <summary>
        /// One handler serves all four preset buttons: the SinceTimeType stored in each button's
        /// Tag in BuildBuiltInFiltersPanel picks the range. The filter gets DateTime.Now for both
        /// dates, the end date disabled and no name, so the calendars play no part here.
        /// </summary>
        private void BuiltInFilterButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            SinceTimeType sinceType = (SinceTimeType)((Button)sender).Tag;

            TrackFeatureUseEvent.For(
                mRepSpec,
                GetBuiltInFilterFeature(sinceType));

            ApplyFilter(
                new DateFilter(
                    sinceType,
                    DateTime.Now,
                    false,
                    DateTime.Now,
                    null));
        }

        /// <summary>
        /// Maps the preset type to its feature-tracking label. Any type outside the four preset
        /// cases returns null.
        /// </summary>
        string GetBuiltInFilterFeature(SinceTimeType sinceType)
        {
            switch (sinceType)
            {
                case SinceTimeType.Week:
                    return "date filter last week button click";
                case SinceTimeType.FifteenDays:
                    return "date filter last 15 days button click";
                case SinceTimeType.Month:
                    return "date filter last month button click";
                case SinceTimeType.ThreeMonths:
                    return "date filter last 3 months button click";
            }

            return null;
        }

        /// <summary>
        /// Builds a custom filter from the two calendars and the range radio button, then stores
        /// it. Nothing is applied and the popup stays open.
        /// </summary>
        private void SaveCurrentFilterButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(
                mRepSpec,
                "date filter save current filter");

            // The start date passes through AdjustToStartDate and the end date through
            // AdjustToEndDate, the same way ApplyButton_Click does it.
            DateTime initialDate = CalculateSinceTime.AdjustToStartDate(
                (DateTime)mInitialCalendar.SelectedDate);

            DateTime endDate = CalculateSinceTime.AdjustToEndDate(
                (DateTime)mEndCalendar.SelectedDate);

            // IsChecked is a nullable bool; the cast takes its current value as the end-date flag.
            bool isEndDateEnabled = (bool)mDateRangeRadioButton.IsChecked;

            // The existing saved filter names are passed so GenerateFilterName can see them. A
            // null saved list from config becomes an empty list.
            string filterName = DateFilter.GenerateFilterName(
                initialDate,
                endDate,
                isEndDateEnabled,
                mConfig.GetSavedFilters()?.Select(
                    f => f.FilterName).ToList() ?? new List<string>());

            DateFilter newFilter = new DateFilter(
                SinceTimeType.Custom,
                initialDate,
                isEndDateEnabled,
                endDate,
                filterName);

            // The config is updated first, then the visible list is appended to. This keeps the
            // list matching the config without reloading it.
            mConfig.SaveFilter(newFilter);

            mSavedFiltersPanel.Append(newFilter);
        }

        /// <summary>
        /// Applies the custom dates as an unnamed filter through the same ApplyFilter path the
        /// presets use.
        /// </summary>
        private void ApplyButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(
                mRepSpec,
                "date filter apply button click");

            ApplyFilter(
                new DateFilter(
                    SinceTimeType.Custom,
                    CalculateSinceTime.AdjustToStartDate(
                        (DateTime)mInitialCalendar.SelectedDate),
                    (bool)mDateRangeRadioButton.IsChecked,
                    CalculateSinceTime.AdjustToEndDate(
                        (DateTime)mEndCalendar.SelectedDate),
                    null));
        }

        /// <summary>
        /// The config already holds the new filter while ApplyDateFilter runs. A false result puts
        /// the old one back, so the config keeps only filters the view accepted. The popup closes
        /// whatever the result.
        /// </summary>
        void ApplyFilter(DateFilter filter)
        {
            DateFilter oldFilter = mConfig.GetCurrentFilter();

            mConfig.SetCurrentFilter(filter);

            if (!mFilterableView.ApplyDateFilter(oldFilter, filter))
            {
                mConfig.SetCurrentFilter(oldFilter);
            }

            mPopupCloser.Close();
        }

        /// <summary>
        /// Called by SavedFiltersPanel when a saved filter is chosen. It records the feature use
        /// and then takes the same path as the buttons.
        /// </summary>
        void SavedFiltersPanel<DateFilter>.ISavedFiltersOperations.ApplyFilter(
            DateFilter dateFilter)
        {
            TrackFeatureUseEvent.For(
                mRepSpec,
                "date filter apply saved filter button click");

            ApplyFilter(dateFilter);
        }

        /// <summary>
        /// If the renamed filter equals the current one by DateFilter.AreEqual, the current filter
        /// is renamed too and the listener gets the new name. The list is then reloaded from config
        /// instead of being edited in place.
        /// </summary>
        void SavedFiltersPanel<DateFilter>.ISavedFiltersOperations.RenameFilter(
            DateFilter filter,
            string newName)
        {
            TrackFeatureUseEvent.For(
                mRepSpec,
                "date filter rename saved filter button click");

            if (DateFilter.AreEqual(filter, mConfig.GetCurrentFilter()))
            {
                mConfig.RenameCurrentFilter(newName);
                mFilterNameChangeListener.OnFilterNameChanged(newName);
            }

            mConfig.RenameSavedFilter(filter, newName);

            mSavedFiltersPanel.LoadConfiguration(
                mConfig.GetSavedFilters());
        }

        /// <summary>
        /// Removes the filter from config and from the visible list. The current filter is left
        /// unchanged even if it matches the deleted one.
        /// </summary>
        void SavedFiltersPanel<DateFilter>.ISavedFiltersOperations.DeleteFilter(
            DateFilter filter)
        {
            TrackFeatureUseEvent.For(
                mRepSpec,
                "date filter delete saved filter button click");

            mConfig.RemoveSavedFilter(filter);

            mSavedFiltersPanel.Remove(filter);
        }

        /// <summary>
        /// Pushes typed text into the start calendar. Text that DateTime.TryParse rejects, such as
        /// a half-typed date, leaves the calendar unchanged.
        /// </summary>
        private void InitialDateTextBox_TextChanged(
            object sender,
            TextChangedEventArgs e)
        {
            // Set while the calendar handler writes this box. Returning here stops the text from
            // being parsed straight back into the calendar.
            if (mIsUpdatingDateTextBox)
            {
                return;
            }

            if (!DateTime.TryParse(mInitialDateTextBox.Text,
                out DateTime newDate))
            {
                return;
            }

            // Makes InitialCalendar_SelectedDatesChanged skip its rewrite of the text box, so the
            // user's typing is not replaced by the short-date form.
            mIsUpdatingCalendar = true;

            try
            {
                // A parsed date after today falls in the blackout range, so SetDate only moves the
                // displayed month and the old selection stays.
                SetDate(mInitialCalendar, newDate);

                // Runs pending dispatcher jobs before the finally clears the flag, so work queued
                // by the selection change still sees the flag set.
                Dispatcher.UIThread.RunJobs();
            }
            finally
            {
                mIsUpdatingCalendar = false;
            }
        }

        /// <summary>
        /// Same flow as the start box, aimed at the end calendar and guarded by the same two flags.
        /// </summary>
        private void EndDateTextBox_TextChanged(
            object sender,
            TextChangedEventArgs e)
        {
            if (mIsUpdatingDateTextBox)
            {
                return;
            }

            if (!DateTime.TryParse(mEndDateTextBox.Text,
                out DateTime newDate))
            {
                return;
            }

            mIsUpdatingCalendar = true;

            try
            {
                SetDate(mEndCalendar, newDate);

                Dispatcher.UIThread.RunJobs();
            }
            finally
            {
                mIsUpdatingCalendar = false;
            }
        }

        /// <summary>
        /// Writes the selected date back into the start box in short-date form.
        /// mIsUpdatingDateTextBox keeps InitialDateTextBox_TextChanged from parsing it back into
        /// the calendar.
        /// </summary>
        private void InitialCalendar_SelectedDatesChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            // True when the change came from typing in the text box, which already holds the date
            // the user entered.
            if (mIsUpdatingCalendar)
            {
                return;
            }

            mIsUpdatingDateTextBox = true;

            try
            {
                mInitialDateTextBox.Text = mInitialCalendar.SelectedDate.
                    Value.ToShortDateString();

                // Runs queued jobs while the text-box flag is still set, for the same reason as in
                // the text handlers.
                Dispatcher.UIThread.RunJobs();
            }
            finally
            {
                mIsUpdatingDateTextBox = false;
            }
        }

        /// <summary>
        /// Mirrors InitialCalendar_SelectedDatesChanged for the end calendar and end text box.
        /// </summary>
        private void EndCalendar_SelectedDatesChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            if (mIsUpdatingCalendar)
            {
                return;
            }

            mIsUpdatingDateTextBox = true;

            try
            {
                mEndDateTextBox.Text = mEndCalendar.
                    SelectedDate.Value.ToShortDateString();

                Dispatcher.UIThread.RunJobs();
            }
            finally
            {
                mIsUpdatingDateTextBox = false;
            }
        }

        /// <summary>
        /// Focus, hover and their reversal move the shared edge between the two boxes. Focused
        /// state gives the end box a full border and drops the start box's right border. Normal
        /// state drops the end box's left border and gives the start box a full border.
        /// </summary>
        private void EndDateTextBox_GotFocus(
            object sender,
            GotFocusEventArgs e)
        {
            SetEndDateTextBoxFocusedState();
        }

        private void EndDateTextBox_LostFocus(
            object sender,
            RoutedEventArgs e)
        {
            SetEndDateTextBoxNormalState();
        }

        /// <summary>
        /// Skipped while the start box is focused, so the hover does not drop the right edge of the
        /// focused start box.
        /// </summary>
        private void EndDateTextBox_PointerEntered(
            object sender,
            PointerEventArgs e)
        {
            if (mInitialDateTextBox.IsFocused)
            {
                return;
            }

            SetEndDateTextBoxFocusedState();
        }

        /// <summary>
        /// Skipped while the end box is focused, so moving the pointer away keeps the focused
        /// border.
        /// </summary>
        private void EndDateTextBox_PointerExited(
            object sender,
            PointerEventArgs e)
        {
            if (mEndDateTextBox.IsFocused)
            {
                return;
            }

            SetEndDateTextBoxNormalState();
        }

        /// <summary>
        /// Gives the end box a full border and drops the start box's right edge, so the shared edge
        /// is drawn once.
        /// </summary>
        void SetEndDateTextBoxFocusedState()
        {
            mEndDateTextBox.BorderThickness = new Avalonia.Thickness(1);

            mInitialDateTextBox.BorderThickness = new Avalonia.Thickness(
                1, 1, 0, 1);
        }

        /// <summary>
        /// Restores the layout set in BuildContentPanel: the end box has no left edge and the start
        /// box has a full border.
        /// </summary>
        void SetEndDateTextBoxNormalState()
        {
            mEndDateTextBox.BorderThickness = new Avalonia.Thickness(
                0, 1, 1, 1);

            mInitialDateTextBox.BorderThickness = new Avalonia.Thickness(1);
        }

        /// <summary>
        /// Selects the adjusted date only if it is not blacked out, but always moves the displayed
        /// month to it. Since both calendars black out tomorrow onward, a future date leaves
        /// SelectedDate unchanged while the view jumps to that month.
        /// </summary>
        static void SetDate(Calendar calendar, DateTime date)
        {
            DateTime adjustedDate = CalculateSinceTime.AdjustToStartDate(date);

            if (!calendar.BlackoutDates.Contains(adjustedDate))
            {
                calendar.SelectedDate = adjustedDate;
            }

            calendar.DisplayDate = adjustedDate;
        }

        /// <summary>
        /// Caps the popup height at 403 and lays out the filters column, a vertical separator and
        /// the date content area.
        /// </summary>
        void BuildComponents()
        {
            MaxHeight = 403;

            Panel filtersPanel = BuildFiltersPanel();
            Panel separator = Separators.CreateVerticalSeparator();
            Panel contentPanel = BuildContentPanel();

            this.AddChildren(
                null,
                new Panel[] {
                    filtersPanel,
                    separator},
                contentPanel);
        }

        /// <summary>
        /// A fixed 175-wide column with the preset buttons above the saved filters list.
        /// </summary>
        Panel BuildFiltersPanel()
        {
            Panel builtInFiltersPanel = BuildBuiltInFiltersPanel();
            Panel savedFiltersPanel = BuildSavedFiltersPanel();

            DockPanel result = new DockPanel();
            result.Width = 175;

            result.AddChildren(
                builtInFiltersPanel,
                null,
                savedFiltersPanel);

            return result;
        }

        /// <summary>
        /// Creates the four preset buttons and stores each one's SinceTimeType in Tag.
        /// BuiltInFilterButton_Click casts that Tag back, so each Tag must hold a SinceTimeType.
        /// </summary>
        Panel BuildBuiltInFiltersPanel()
        {
            StackPanel result = new StackPanel();
            result.Margin = new Thickness(10, 10, 5, 5);

            mOneWeekAgoButton = BuildBuiltInFilterButton.Build(
                PlasticLocalization.GetString(PlasticLocalization.Name.LastWeek));
            mOneWeekAgoButton.Tag = SinceTimeType.Week;

            mFifteenDaysAgoButton = BuildBuiltInFilterButton.Build(
                PlasticLocalization.GetString(PlasticLocalization.Name.Last15Days));
            mFifteenDaysAgoButton.Tag = SinceTimeType.FifteenDays;

            mOneMonthAgoButton = BuildBuiltInFilterButton.Build(
                PlasticLocalization.GetString(PlasticLocalization.Name.LastMonth));
            mOneMonthAgoButton.Tag = SinceTimeType.Month;

            mThreeMonthsAgoButton = BuildBuiltInFilterButton.Build(
                PlasticLocalization.GetString(PlasticLocalization.Name.Last3Months));
            mThreeMonthsAgoButton.Tag = SinceTimeType.ThreeMonths;

            EventExceptionsCatcher.SetClickEvent(
                mOneWeekAgoButton,
                BuiltInFilterButton_Click,
                mEventsTranslator);
            EventExceptionsCatcher.SetClickEvent(
                mFifteenDaysAgoButton,
                BuiltInFilterButton_Click,
                mEventsTranslator);
            EventExceptionsCatcher.SetClickEvent(
                mOneMonthAgoButton,
                BuiltInFilterButton_Click,
                mEventsTranslator);
            EventExceptionsCatcher.SetClickEvent(
                mThreeMonthsAgoButton,
                BuiltInFilterButton_Click,
                mEventsTranslator);

            result.Children.Add(mOneWeekAgoButton);
            result.Children.Add(mFifteenDaysAgoButton);
            result.Children.Add(mOneMonthAgoButton);
            result.Children.Add(mThreeMonthsAgoButton);

            return result;
        }

        /// <summary>
        /// A bold title above the list. The list is given this popup as its operations object, so
        /// its apply, rename and delete actions come back to the explicit interface methods above.
        /// </summary>
        Panel BuildSavedFiltersPanel()
        {
            DockPanel result = new DockPanel();
            result.Margin = new Thickness(10, 5, 5, 5);

            TextBlock title = TextBlocks.CreateTextBlock();
            title.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.DateFilterSavedFiltersTitle);
            title.FontWeight = FontWeight.Bold;
            title.Margin = AppUiFramework.ControlBuilder.Margin.DefaultBottom;

            mSavedFiltersPanel =
                new SavedFiltersPanel<DateFilter>(this);

            result.AddChildren(
                title,
                null,
                mSavedFiltersPanel);

            return result;
        }

        /// <summary>
        /// Builds a 2x2 grid: the row 0 text boxes sit above the row 1 calendars, with the start
        /// controls in column 0 and the end controls in column 1.
        /// </summary>
        Panel BuildContentPanel()
        {
            DockPanel result = new DockPanel();
            result.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;

            Panel radioButtonsPanel = BuildRadioButtonsPanel();

            Grid calendarPanel = new Grid();
            calendarPanel.Margin = new Thickness(20, 0, 20, 10);
            calendarPanel.ColumnDefinitions.Add(
                new ColumnDefinition(GridLength.Auto));
            calendarPanel.ColumnDefinitions.Add(
                new ColumnDefinition(GridLength.Auto));
            calendarPanel.RowDefinitions.Add(
                new RowDefinition(GridLength.Auto));
            calendarPanel.RowDefinitions.Add(
                new RowDefinition(GridLength.Auto));

            // The same calendar glyph at size 18 is used as an inner-left icon in both text boxes,
            // each with its own Image control.
            int textBoxIconSize = 18;
            Avalonia.Media.IImage imageLeft =
                PlasticImages.GetImage(
                    PlasticImages.Name.Calendar,
                    ThemeBrushes.Name.GlyphsNormal);

            mInitialDateTextBox = TextBoxes.CreateTextBox();

            Image iconLeft = Images.CreateImage(
                imageLeft, textBoxIconSize);
            iconLeft.Margin = new Thickness(8, 0, 0, 0);

            mInitialDateTextBox.InnerLeftContent = iconLeft;

            mEndDateTextBox = TextBoxes.CreateTextBox();
            // The end box starts without a left border, matching SetEndDateTextBoxNormalState, so
            // it joins the start box without a doubled edge.
            mEndDateTextBox.BorderThickness = new Avalonia.Thickness(0, 1, 1, 1);

            Image iconRight = Images.CreateImage(
                imageLeft, textBoxIconSize);
            iconRight.Margin = new Thickness(8, 0, 0, 0);

            mEndDateTextBox.InnerLeftContent = iconRight;

            // Focus and pointer handlers are hooked only on the end box. They restyle both boxes
            // through the two border-state methods.
            EventExceptionsCatcher.SetGotFocusEvent(
                mEndDateTextBox,
                EndDateTextBox_GotFocus,
                mEventsTranslator);
            EventExceptionsCatcher.SetLostFocusEvent(
                mEndDateTextBox,
                EndDateTextBox_LostFocus,
                mEventsTranslator);
            EventExceptionsCatcher.SetPointerEnteredEvent(
                mEndDateTextBox,
                EndDateTextBox_PointerEntered,
                mEventsTranslator);
            EventExceptionsCatcher.SetPointerExitedEvent(
                mEndDateTextBox,
                EndDateTextBox_PointerExited,
                mEventsTranslator);

            EventExceptionsCatcher.SetTextChangedEvent(
                mInitialDateTextBox,
                InitialDateTextBox_TextChanged,
                mEventsTranslator);
            EventExceptionsCatcher.SetTextChangedEvent(
                mEndDateTextBox,
                EndDateTextBox_TextChanged,
                mEventsTranslator);

            // Dates from tomorrow up to DateTime.MaxValue are blacked out, using DateTime.Today at
            // build time. SetDate checks this range before selecting.
            mInitialCalendar = new Calendar();
            mInitialCalendar.BlackoutDates.Add(new CalendarDateRange(
                DateTime.Today.AddDays(1), DateTime.MaxValue));

            mEndCalendar = new Calendar();
            // As with the end text box, the end calendar's left border is dropped so the two
            // calendars share a single edge.
            mEndCalendar.BorderThickness =
                new Avalonia.Thickness(0, 1, 1, 1);
            mEndCalendar.BlackoutDates.Add(new CalendarDateRange(
                DateTime.Today.AddDays(1), DateTime.MaxValue));

            EventExceptionsCatcher.SetSelectedDatesChangedEvent(
                mInitialCalendar,
                InitialCalendar_SelectedDatesChanged,
                mEventsTranslator);
            EventExceptionsCatcher.SetSelectedDatesChangedEvent(
                mEndCalendar,
                EndCalendar_SelectedDatesChanged,
                mEventsTranslator);

            Grid.SetRow(mInitialDateTextBox, 0);
            Grid.SetRow(mEndDateTextBox, 0);
            Grid.SetRow(mInitialCalendar, 1);
            Grid.SetRow(mEndCalendar, 1);

            Grid.SetColumn(mInitialDateTextBox, 0);
            Grid.SetColumn(mEndDateTextBox, 1);
            Grid.SetColumn(mInitialCalendar, 0);
            Grid.SetColumn(mEndCalendar, 1);

            calendarPanel.Children.Add(mInitialDateTextBox);
            calendarPanel.Children.Add(mEndDateTextBox);
            calendarPanel.Children.Add(mInitialCalendar);
            calendarPanel.Children.Add(mEndCalendar);

            Panel horizontalSeparator = Separators.CreateHorizontalSeparator();
            Panel buttonsPanel = BuildButtonsPanel();

            // The radio buttons sit above the calendar grid, and the buttons panel and a
            // horizontal separator sit below it.
            result.AddChildren(
                new Panel[] { radioButtonsPanel },
                null,
                calendarPanel,
                null,
                new Panel[] { buttonsPanel, horizontalSeparator });

            return result;
        }

        /// <summary>
        /// A horizontal row holding the two mode radio buttons. Their click handlers only toggle
        /// the end controls' visibility.
        /// </summary>
        Panel BuildRadioButtonsPanel()
        {
            StackPanel result = new StackPanel();
            result.Spacing = 5;
            result.Margin = new Thickness(20, 0, 20, 0);
            result.Orientation = Orientation.Horizontal;

            mSinceSpecifiedDateRadioButton = Buttons.CreateRadioButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DateFilterSinceSpecifiedDateButtonText));
            mDateRangeRadioButton = Buttons.CreateRadioButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DateFilterDateRangeButtonText));

            EventExceptionsCatcher.SetClickEvent(
                mSinceSpecifiedDateRadioButton,
                SinceSpecifiedDateRadioButton_Click,
                mEventsTranslator);
            EventExceptionsCatcher.SetClickEvent(
                mDateRangeRadioButton,
                DateRangeRadioButton_Click,
                mEventsTranslator);

            result.Children.Add(mSinceSpecifiedDateRadioButton);
            result.Children.Add(mDateRangeRadioButton);

            return result;
        }

        /// <summary>
        /// Save current filter on one side and the primary Apply button on the other, each wired
        /// through EventExceptionsCatcher like the other controls.
        /// </summary>
        Panel BuildButtonsPanel()
        {
            mSaveCurrentFilterButton = Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DateFilterSaveCurrentFilterButtonText));
            mApplyButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Apply));

            EventExceptionsCatcher.SetClickEvent(
                mSaveCurrentFilterButton,
                SaveCurrentFilterButton_Click,
                mEventsTranslator);
            EventExceptionsCatcher.SetClickEvent(
                mApplyButton,
                ApplyButton_Click,
                mEventsTranslator);

            DockPanel result = new DockPanel();
            result.Margin = new Thickness(20, 10);

            result.AddChildren(
                null,
                mSaveCurrentFilterButton,
                null,
                mApplyButton);

            return result;
        }

        /// <summary>
        /// Told the new name when the renamed saved filter is also the current filter.
        /// </summary>
        internal interface IFilterNameChangeListener
        {
            void OnFilterNameChanged(string newName);
        }

        /// <summary>
        /// Called at the end of every ApplyFilter, whether or not the view accepted the filter.
        /// </summary>
        internal interface IPopupCloser
        {
            void Close();
        }

        /// <summary>
        /// Exposes the start text box and Apply button to other code in the assembly.
        /// </summary>
        internal TextBox InitialDateTextBox { get { return mInitialDateTextBox; } }
        internal Button ApplyButton { get { return mApplyButton; } }

        Button mOneWeekAgoButton;
        Button mFifteenDaysAgoButton;
        Button mOneMonthAgoButton;
        Button mThreeMonthsAgoButton;

        SavedFiltersPanel<DateFilter> mSavedFiltersPanel;

        RadioButton mSinceSpecifiedDateRadioButton;
        RadioButton mDateRangeRadioButton;

        TextBox mInitialDateTextBox;
        TextBox mEndDateTextBox;
        Calendar mInitialCalendar;
        Calendar mEndCalendar;

        Button mSaveCurrentFilterButton;
        Button mApplyButton;

        /// <summary>
        /// Reentrancy guards for the text box and calendar mirroring. Each is set only inside a try
        /// block and cleared in its finally.
        /// </summary>
        bool mIsUpdatingDateTextBox;
        bool mIsUpdatingCalendar;

        readonly IFilterConfig<DateFilter> mConfig;
        readonly RepositorySpec mRepSpec;
        readonly FiltersPanel.IFilterableView mFilterableView;
        readonly IPopupCloser mPopupCloser;
        readonly IFilterNameChangeListener mFilterNameChangeListener;

        /// <summary>
        /// One translator instance is used for every Set and Unset call. Dispose passes this same
        /// instance when unhooking the handlers.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator =
            new ProtectedEventsTranslator();
    }
}
