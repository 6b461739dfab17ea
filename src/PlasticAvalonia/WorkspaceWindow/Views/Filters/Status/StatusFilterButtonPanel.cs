/*
 * Shows a titled filter button whose flyout hosts a StatusFilterPopup and whose text lists the
 * selected code review statuses. Which stored filter it edits depends on the
 * IStatusFilterConfiguration given to SetConfiguration. Until that call, mConfig is null, and the
 * text update, LoadFilters and the clear action all do nothing. Clearing means selecting all three
 * statuses again. The popup calls FiltersChanged after each saved checkbox change.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

using Codice.CM.Common;

using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Status
{
  internal class StatusFilterButtonPanel :
    Panel,
    StatusFilterPopup.IFilterChangeListener
  {
    internal StatusFilterPopup FilterPopup { get { return mFilterPopup; } }
    internal AppUiFramework.Controls.FilterButton FilterButton { get { return mFilterButton; } }
    internal Flyout FilterFlyout { get { return mFilterFlyout; } }

    internal StatusFilterButtonPanel(
      string title,
      WorkspaceInfo wkInfo,
      FiltersPanel.IFilterableView filterableView)
    {
      mWkInfo = wkInfo;
      mFilterableView = filterableView;

      // The out parameters let the helper assign the readonly control fields. mWkInfo and
      // mFilterableView must already be set, because the popup is built with them.
      BuildComponents(
        title,
        out mFilterButton,
        out mFilterPopup,
        out mFilterFlyout);
    }

    internal void SetConfiguration(IStatusFilterConfiguration config)
    {
      mConfig = config;
    }

    internal void LoadFilters()
    {
      UpdateFilterButtonText();

      if (mConfig != null)
      {
        mFilterPopup.SetConfig(mConfig);
      }
    }

    internal void Dispose()
    {
      EventExceptionsCatcher.UnsetClearFilterClickEvent(
        mFilterButton, FilterButton_OnClearFilterClick,
        mEventsTranslator);

      mFilterPopup.Dispose();
    }

    void StatusFilterPopup.IFilterChangeListener.FiltersChanged()
    {
      UpdateFilterButtonText();
    }

    void UpdateFilterButtonText()
    {
      if (mConfig == null)
      {
        return;
      }

      // With all three statuses selected, nothing is filtered out, so the button shows no filter
      // text.
      if (mConfig.Value.HasAllFlags(
            CodeReviewStatus.Reviewed |
            CodeReviewStatus.ReworkRequired |
            CodeReviewStatus.UnderReview))
      {
        mFilterButton.FilterText = string.Empty;
        return;
      }

      // Otherwise, labels are added in the order under review, reviewed, rework required and
      // joined with " + ". For example, UnderReview | ReworkRequired gives the Pending label, " +
      // ", then the Rejected label.
      List<string> listStatus = new List<string>();

      if (mConfig.Value.HasFlag(CodeReviewStatus.UnderReview))
        listStatus.Add(PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewStatus_Pending));

      if (mConfig.Value.HasFlag(CodeReviewStatus.Reviewed))
        listStatus.Add(PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewStatus_Approved));

      if (mConfig.Value.HasFlag(CodeReviewStatus.ReworkRequired))
        listStatus.Add(PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewStatus_Rejected));

      mFilterButton.FilterText = string.Join(" + ", listStatus);
    }

    void FilterButton_OnClearFilterClick(object sender, RoutedEventArgs e)
    {
      if (mConfig == null)
      {
        return;
      }

      // Clearing restores the full set of statuses, the same state that gives an empty button
      // text. The value is saved first, then the popup checkboxes are re-checked to match, and
      // then the view reapplies its filter.
      mConfig.Value = CodeReviewStatus.UnderReview |
        CodeReviewStatus.Reviewed | CodeReviewStatus.ReworkRequired;

      mConfig.Save(mWkInfo);

      mFilterPopup.ResetFilterSelection();

      mFilterableView.ApplyFilter();
    }

    void BuildComponents(
      string title,
      out AppUiFramework.Controls.FilterButton filterButton,
      out StatusFilterPopup filterPopup,
      out Flyout filterFlyout)
    {
      filterButton = new AppUiFramework.Controls.FilterButton()
      {
        Title = title,
        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
        MaxWidth = 300
      };

      // mEventsTranslator is ready because field initializers run before the constructor body.
      // Dispose unhooks with this same handler and translator.
      EventExceptionsCatcher.SetClearFilterClickEvent(
        filterButton, FilterButton_OnClearFilterClick,
        mEventsTranslator);

      filterPopup = new StatusFilterPopup(
        mWkInfo, mFilterableView, this);

      filterFlyout = new Flyout();
      filterFlyout.Content = filterPopup;
      filterFlyout.Placement = Avalonia.Controls.PlacementMode.BottomEdgeAlignedLeft;

      filterButton.Flyout = filterFlyout;

      Children.Add(filterButton);
    }

    IStatusFilterConfiguration mConfig;
    readonly StatusFilterPopup mFilterPopup;
    readonly AppUiFramework.Controls.FilterButton mFilterButton;
    readonly Flyout mFilterFlyout;
    readonly WorkspaceInfo mWkInfo;
    readonly FiltersPanel.IFilterableView mFilterableView;

    readonly ProtectedEventsTranslator mEventsTranslator =
      new ProtectedEventsTranslator();
  }
}
