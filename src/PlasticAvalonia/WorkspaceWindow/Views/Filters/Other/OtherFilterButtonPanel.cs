/*
 * Shows a filter button whose flyout hosts an OtherFilterPopup and whose text sums up three
 * display options of the workspace UI configuration: relevant changesets only, pending-to-merge
 * branches only and related branches. The constructor builds the button, popup and flyout.
 * SetWorkspaceUIConfiguration must run before LoadOtherFilters or any popup change, because the
 * text update reads mConfig with no null check. The popup reports changes back through
 * IFilterChangeListener, and the button's clear action turns all three options off.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Other
{
  internal class OtherFilterButtonPanel :
    Panel,
    OtherFilterPopup.IFilterChangeListener
  {
    internal OtherFilterPopup FilterPopup { get { return mFilterPopup; } }
    internal AppUiFramework.Controls.FilterButton FilterButton { get { return mFilterButton; } }
    internal Flyout FilterFlyout { get { return mFilterFlyout; } }

    internal OtherFilterButtonPanel(
      WorkspaceInfo wkInfo,
      RepositorySpec repSpec,
      FiltersPanel.IFilterableView filterableView)
    {
      mWkInfo = wkInfo;
      mFilterableView = filterableView;

      // mWkInfo and mFilterableView are assigned first because BuildComponents passes them to the
      // popup.
      BuildComponents(repSpec);
    }

    internal void SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
    {
      mConfig = config;
    }

    /// <summary>
    /// Refreshes the button text and hands the same config to the popup, so both show the stored
    /// options.
    /// </summary>
    internal void LoadOtherFilters()
    {
      UpdateFilterButtonText();
      mFilterPopup.SetConfig(mConfig);
    }

    /// <summary>
    /// Unhooks the clear handler using the same handler and translator instance that
    /// BuildComponents used to hook it.
    /// </summary>
    internal void Dispose()
    {
      EventExceptionsCatcher.UnsetClearFilterClickEvent(
        mFilterButton, FilterButton_OnClearFilterClick,
        mEventsTranslator);

      mFilterPopup.Dispose();
    }

    /// <summary>
    /// Called by the popup after a display option changes, so the button text follows the new
    /// configuration.
    /// </summary>
    void OtherFilterPopup.IFilterChangeListener.FiltersChanged()
    {
      UpdateFilterButtonText();
    }

    /// <summary>
    /// Collects the label of each enabled option in a fixed order and joins them with " + ". For
    /// example, relevant changesets plus related branches gives those two labels with one
    /// separator, and no enabled option gives an empty string.
    /// </summary>
    void UpdateFilterButtonText()
    {
      List<string> listStatus = new List<string>();

      if (mConfig.DisplayOptions.DisplayOnlyRelevantChangesets)
        listStatus.Add(PlasticLocalization.GetString(PlasticLocalization.Name.ConfigUI_OnlyRelevantChangesets));

      if (mConfig.DisplayOptions.DisplayOnlyPendingToMergeBranches)
        listStatus.Add(PlasticLocalization.GetString(PlasticLocalization.Name.ConfigUI_OnlyPendingToMergeBranches));

      if (mConfig.DisplayOptions.ShowRelatedBranches)
        listStatus.Add(PlasticLocalization.GetString(PlasticLocalization.Name.ConfigUI_ShowRelatedBranches));

      mFilterButton.FilterText = string.Join(" + ", listStatus);
    }

    /// <summary>
    /// Clearing turns every display option off; then it saves, syncs the popup checkboxes and the
    /// button text and refreshes the view, in that order.
    /// </summary>
    void FilterButton_OnClearFilterClick(object sender, RoutedEventArgs e)
    {
      mConfig.DisplayOptions.DisplayOnlyRelevantChangesets = false;
      mConfig.DisplayOptions.DisplayOnlyPendingToMergeBranches = false;
      mConfig.DisplayOptions.ShowRelatedBranches = false;

      mConfig.Save(mWkInfo);

      mFilterPopup.ResetFilterSelection();
      UpdateFilterButtonText();

      mFilterableView.ApplyFilter();
    }

    void BuildComponents(RepositorySpec repSpec)
    {
      mFilterButton = new AppUiFramework.Controls.FilterButton()
      {
        Title = PlasticLocalization.GetString(PlasticLocalization.Name.Filter_ObjectTypeDropDownTitle),
        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
        MaxWidth = 300
      };

      // mEventsTranslator is already set here because field initializers run before the
      // constructor body calls BuildComponents.
      EventExceptionsCatcher.SetClearFilterClickEvent(
        mFilterButton, FilterButton_OnClearFilterClick,
        mEventsTranslator);

      // Passing this as the listener routes popup changes into FiltersChanged.
      mFilterPopup = new OtherFilterPopup(
        mWkInfo, repSpec, mFilterableView, this);

      mFilterFlyout = new Flyout();
      mFilterFlyout.Content = mFilterPopup;
      mFilterFlyout.Placement = Avalonia.Controls.PlacementMode.BottomEdgeAlignedLeft;

      mFilterButton.Flyout = mFilterFlyout;

      Children.Add(mFilterButton);
    }

    OtherFilterPopup mFilterPopup;
    AppUiFramework.Controls.FilterButton mFilterButton;
    Flyout mFilterFlyout;
    WorkspaceUIConfiguration mConfig;
    readonly WorkspaceInfo mWkInfo;
    readonly FiltersPanel.IFilterableView mFilterableView;

    readonly ProtectedEventsTranslator mEventsTranslator =
      new ProtectedEventsTranslator();
  }
}
