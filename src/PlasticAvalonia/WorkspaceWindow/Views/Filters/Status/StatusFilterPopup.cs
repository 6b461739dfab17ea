/*
 * Holds three checkboxes, one per code review status flag, that edit the CodeReviewStatus value of
 * an IStatusFilterConfiguration. A click maps its checkbox to a flag and sets or clears that flag
 * in the configuration. It then saves, asks the view to reapply its filter and notifies the
 * listener, which the button panel uses to refresh its text. SetConfig attaches the configuration
 * and syncs the boxes from it. Before that call, clicks change only the checkboxes. A click can
 * never leave all three boxes unchecked.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Status
{
  internal class StatusFilterPopup : StackPanel
  {
    internal interface IFilterChangeListener
    {
      void FiltersChanged();
    }

    internal CheckBox ReviewedCheckBox { get { return mReviewedCheckBox; } }
    internal CheckBox UnderReviewCheckBox { get { return mUnderReviewCheckBox; } }
    internal CheckBox ReworkRequiredCheckBox { get { return mReworkRequiredCheckBox; } }

    internal StatusFilterPopup(
      WorkspaceInfo wkInfo,
      FiltersPanel.IFilterableView filterableView,
      IFilterChangeListener filterChangeListener)
    {
      mWkInfo = wkInfo;
      mFilterableView = filterableView;
      mFilterChangeListener = filterChangeListener;

      BuildComponents(
        out mUnderReviewCheckBox,
        out mReviewedCheckBox,
        out mReworkRequiredCheckBox);
    }

    /// <summary>
    /// Each box is set from its own flag. For example, Reviewed | UnderReview checks the under
    /// review and reviewed boxes and leaves rework required unchecked.
    /// </summary>
    internal void SetConfig(IStatusFilterConfiguration config)
    {
      mConfig = config;

      mUnderReviewCheckBox.IsChecked = config.Value.HasFlag(CodeReviewStatus.UnderReview);
      mReviewedCheckBox.IsChecked = config.Value.HasFlag(CodeReviewStatus.Reviewed);
      mReworkRequiredCheckBox.IsChecked = config.Value.HasFlag(CodeReviewStatus.ReworkRequired);
    }

    /// <summary>
    /// Touches only the checkboxes, not mConfig. The button panel's clear handler sets and saves
    /// the value itself before calling this.
    /// </summary>
    internal void ResetFilterSelection()
    {
      mUnderReviewCheckBox.IsChecked = true;
      mReviewedCheckBox.IsChecked = true;
      mReworkRequiredCheckBox.IsChecked = true;
    }

    internal void Dispose()
    {
      EventExceptionsCatcher.UnsetClickEvent(
        mUnderReviewCheckBox, UnderReviewCheckBox_Clicked, mEventsTranslator);

      EventExceptionsCatcher.UnsetClickEvent(
        mReviewedCheckBox, ReviewedCheckBox_Clicked, mEventsTranslator);

      EventExceptionsCatcher.UnsetClickEvent(
        mReworkRequiredCheckBox, ReworkRequiredCheckBox_Clicked, mEventsTranslator);
    }

    void UnderReviewCheckBox_Clicked(object sender, EventArgs args)
    {
      CheckBoxClicked(sender, CodeReviewStatus.UnderReview);
    }

    void ReviewedCheckBox_Clicked(object sender, EventArgs args)
    {
      CheckBoxClicked(sender, CodeReviewStatus.Reviewed);
    }

    void ReworkRequiredCheckBox_Clicked(object sender, EventArgs args)
    {
      CheckBoxClicked(sender, CodeReviewStatus.ReworkRequired);
    }

    /// <summary>
    /// Shared by the three click handlers, which differ only in the flag they pass.
    /// </summary>
    void CheckBoxClicked(object sender, CodeReviewStatus status)
    {
      CheckBox checkBox = sender as CheckBox;
      if (checkBox == null)
      {
        return;
      }

      // A null IsChecked is the indeterminate state, which carries no on/off choice, so it is
      // ignored.
      if (checkBox.IsChecked == null)
      {
        return;
      }

      // If this click unchecked the last checked box, the box is re-checked and nothing is saved,
      // so the filter never selects no status. For example, with only Reviewed checked, unchecking
      // it puts the check back.
      if (mReviewedCheckBox.IsChecked == false &&
        mUnderReviewCheckBox.IsChecked == false &&
        mReworkRequiredCheckBox.IsChecked == false)
      {
        checkBox.IsChecked = true;
        return;
      }

      // Without a configuration there is nothing to update, so the checkbox change stays local.
      if (mConfig == null)
      {
        return;
      }

      // The flag is added or removed without touching the other flags. For example, UnderReview |
      // Reviewed with Reviewed unchecked becomes UnderReview.
      if (checkBox.IsChecked.Value)
        mConfig.Value |= status;
      else
        mConfig.Value &= ~status;

      SaveFilter();
    }

    /// <summary>
    /// Runs after the value is updated. It persists the value, reapplies the view filter, then lets
    /// the listener refresh its display.
    /// </summary>
    void SaveFilter()
    {
      mConfig?.Save(mWkInfo);
      mFilterableView.ApplyFilter();

      mFilterChangeListener.FiltersChanged();
    }

    void BuildComponents(
      out CheckBox underReviewCheckBox,
      out CheckBox reviewedCheckBox,
      out CheckBox reworkRequiredCheckBox)
    {
      Children.Add(CreateContentArea(
        out underReviewCheckBox,
        out reviewedCheckBox,
        out reworkRequiredCheckBox));
    }

    Panel CreateContentArea(
      out CheckBox underReviewCheckBox,
      out CheckBox reviewedCheckBox,
      out CheckBox reworkRequiredCheckBox)
    {
      underReviewCheckBox = CreateCheckBox(
        PlasticLocalization.GetString(
          PlasticLocalization.Name.CodeReviewStatus_Pending),
        PlasticImages.GetImage(PlasticImages.Name.CodeReviewPending, ThemeBrushes.Name.CodeReview),
        UnderReviewCheckBox_Clicked);

      reviewedCheckBox = CreateCheckBox(
        PlasticLocalization.GetString(
          PlasticLocalization.Name.CodeReviewStatus_Approved),
        PlasticImages.GetImage(PlasticImages.Name.CodeReviewReviewed, ThemeBrushes.Name.CodeReviewReviewed),
        ReviewedCheckBox_Clicked);

      reworkRequiredCheckBox = CreateCheckBox(
        PlasticLocalization.GetString(
          PlasticLocalization.Name.CodeReviewStatus_Rejected),
        PlasticImages.GetImage(PlasticImages.Name.CodeReviewReworkRequired, ThemeBrushes.Name.CodeReviewReworkRequired),
        ReworkRequiredCheckBox_Clicked);

      // Stacks the checkboxes 5 apart in the order under review, reviewed, rework required, with a
      // margin of 15 horizontally and 10 vertically.
      Panel result = EntriesPacker.CreateVPanel(
        5,
        new Control[] { underReviewCheckBox, reviewedCheckBox, reworkRequiredCheckBox });

      result.Margin = new Thickness(
        15.0, 10.0);

      return result;
    }

    CheckBox CreateCheckBox(
      string text,
      IImage icon,
      EventHandler<RoutedEventArgs> eventHandler)
    {
      const int ICON_SIZE = 20;

      Image imageIcon = AppUiFramework.ControlBuilder.Images.CreateImage(
        icon, ICON_SIZE);
      imageIcon.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

      TextBlock textLabel = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
        text);
      textLabel.VerticalAlignment = VerticalAlignment.Center;

      // The checkbox content is a horizontal panel of a size-20 icon and the label, 10 apart. The
      // click handler is hooked through mEventsTranslator so Dispose can unhook it with the same
      // pair.
      CheckBox result =
        AppUiFramework.ControlBuilder.Checkboxes.CreateCheckBox(
          EntriesPacker.CreateHPanel(
            10,
          new Control[] { imageIcon, textLabel }));

      result.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

      EventExceptionsCatcher.SetClickEvent(result, eventHandler, mEventsTranslator);

      return result;
    }

    IStatusFilterConfiguration mConfig;
    readonly CheckBox mUnderReviewCheckBox;
    readonly CheckBox mReviewedCheckBox;
    readonly CheckBox mReworkRequiredCheckBox;
    readonly WorkspaceInfo mWkInfo;
    readonly FiltersPanel.IFilterableView mFilterableView;
    readonly IFilterChangeListener mFilterChangeListener;

    readonly ProtectedEventsTranslator mEventsTranslator =
      new ProtectedEventsTranslator();
  }
}
